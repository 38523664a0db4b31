/*
 * Turns a built Package into an EmittedPackage by passing each module, in order, to one
 * ModuleEmitter made per Emit call. The whole package is passed along with every module. The
 * result keeps the modules in the package's order.
 */
using Seldalia.WebGenerator;
using Microsoft.Extensions.Options;

namespace Seldalia.WebGenerator;

public class PackageEmitter
{
    private readonly TypeWalker typeWalker;
    private readonly IOptions<WebGeneratorOptions> options;
 
    public PackageEmitter(TypeWalker typeWalker, IOptions<WebGeneratorOptions> options)
    {
        this.typeWalker = typeWalker;
        this.options = options;
    }
 
    public EmittedPackage Emit(Package package)
    {
        var modules = new List<EmittedModule>();
        var moduleEmitter = new ModuleEmitter(typeWalker, options);
        foreach (var module in package.Modules) {
            modules.Add(moduleEmitter.Emit(module, package));
        }

        return new EmittedPackage {
            Modules = modules
        };
    }

}

public class EmittedPackage
{
    public List<EmittedModule> Modules { get; set; }
}

/*
 * "__default" is used when no packageId is given and as the id of the default package definition.
 */
namespace Seldalia.WebGenerator;

public class WebgenConstants
{
    public const string DefaultPackageId = "__default";
}

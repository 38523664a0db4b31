/*
 * Boolean flag that can be switched on for a scope: Disable sets it and returns a disposable that
 * clears it again.
 */
namespace Seldalia.Utilities;

public class UnsafeFlag
{
    public bool IsDisabled { get; set; }

    public DisposableAction Disable()
    {
        IsDisabled = true;
        // Disposing always sets the flag to false, whatever it was before Disable was called.
        return new DisposableAction(() => { IsDisabled = false; });
    }

    public static CombinedDisposableActions DisableCombine(params UnsafeFlag[] disposables)
    {
        var disposablesToAdd = disposables.Select(r => r.Disable()).ToList();
        return new CombinedDisposableActions(disposablesToAdd.ToArray());
    }
}

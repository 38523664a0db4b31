/*
 * Declares a seed step with an order, a key, a repeat-run flag and an asynchronous Run.
 */
namespace Seldalia.Utilities;

public interface ISeedRunner
{
    int Order { get; }
    bool AllowMultipleRuns { get; }
    string Key { get; }

    Task Run();
}

/*
 * Runs a delegate and swallows any exception it throws. The async overload also swallows
 * exceptions from the awaited task, including cancellation.
 */
namespace Seldalia.InspectorApi;

public static class ExceptionEater
{
    public static void Run(Action inner) {
        try {
            inner.Invoke();
        } catch (Exception) {
            // ignores
        }
    }

    public static async Task Run(Func<Task> inner) {
        try {
            await inner.Invoke();
        } catch (Exception) {
            // ignores
        }
    }
}

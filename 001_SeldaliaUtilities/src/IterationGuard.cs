/*
 * Counts calls to Next and throws InvalidOperationException once the count passes the limit, while
 * Reset starts the count over from zero.
 */
namespace Seldalia.Utilities;

public class IterationGuard(int limit = 1000)
{
    private int _limit = limit;
    private int _current = 0;

    public void Next()
    {
        _current++;
        // The test is strictly greater, so with the default limit of 1000 the first 1000 calls
        // pass and the 1001st call throws.
        if (_current > _limit)
        {
            throw new InvalidOperationException("Iteration limit exceeded.");
        }
    }

    public void Reset() => _current = 0;
}

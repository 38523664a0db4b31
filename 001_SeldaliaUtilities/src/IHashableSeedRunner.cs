/*
 * Declares a single method that returns a seed hash as a string.
 */
namespace Seldalia.Utilities;

public interface IHashableSeedRunner
{
    string GetSeedHash();
}

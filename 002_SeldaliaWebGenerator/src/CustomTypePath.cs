/*
 * Pairs a path string from PathFinder with the custom type found there.
 */
namespace Seldalia.WebGenerator;

public record CustomTypePath(string Path, KnownCustomType CustomType);

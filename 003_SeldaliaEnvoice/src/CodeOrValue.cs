/*
 * Holds an optional code next to an optional readable value.
 */
namespace Seldalia.Envoice;

public record CodeOrValue(string? Code, string? Value);

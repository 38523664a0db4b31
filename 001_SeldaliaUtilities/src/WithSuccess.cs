/*
 * Pairs a result object with an enum flag; both properties are required, so object initializers
 * must set them.
 */
namespace Seldalia.Utilities;

using System.Diagnostics.CodeAnalysis;

[SuppressMessage("ReSharper", "UnusedTypeParameter")]
public class WithSuccess<TResult, TEnum> where TResult : class where TEnum : Enum
{
    public required TResult Result { get; set; }
    public required TEnum SuccessFlag { get; set; }
}

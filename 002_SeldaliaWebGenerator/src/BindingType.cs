/*
 * Names the two binding kinds: Body and Query.
 */
namespace Seldalia.WebGenerator;

public enum BindingType
{
    Body,
    Query
}

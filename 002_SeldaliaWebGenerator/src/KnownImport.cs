/*
 * Each member's Description attribute holds the exact identifier text for that import, for example
 * Ky → "ky" and ApiOptions → "ApiOptions", so renaming a member leaves that text unchanged.
 */
using System.ComponentModel;

namespace Seldalia.WebGenerator;

public enum KnownImport
{
    [Description("ky")] Ky,
    [Description("luxon")] Luxon,
    [Description("rehydrate")] Rehydrate,
    [Description("dehydrate")] Dehydrate,
    [Description("handleResponse")] HandleResponse,
    [Description("handleNullResponse")] HandleNullResponse,
    [Description("composeUrl")] ComposeUrl,
    [Description("ApiOptions")] ApiOptions,
    [Description("queryEndpoint")] QueryEndpoint,
    [Description("queryEndpointNoArgs")] QueryEndpointNoArgs,
    [Description("mutationEndpoint")] MutationEndpoint,
    [Description("mutationEndpointNoArgs")] MutationEndpointNoArgs,
    [Description("urlEndpoint")] UrlEndpoint,
    [Description("urlEndpointNoArgs")] UrlEndpointNoArgs,
}

/*
 * HTTP endpoints under api/onboarding that report onboarding status, record progress through the
 * terms, welcome, ad and suggestions steps, and serve an ad page. The terms, welcome and ad
 * actions take no input and only call the matching service. set-viewed-suggestions is the one
 * setter that takes a body and returns a response.
 */
using System.Net.Mime;
using Seldalia.InspectorApi.Services;
using Seldalia.InspectorResources;
using Seldalia.SharedResources;
using Seldalia.WebGenerator;
using Microsoft.AspNetCore.Mvc;

namespace Seldalia.InspectorApi.Controllers;

[ApiController]
[Route("api/onboarding")]
public class OnboardingController : Controller
{
    [HttpGet("get-status")]
    public async Task<GetOnboardingStatus.Response> GetStatus(
        [FromServices] GetOnboardingStatus getOnboardingStatus
    ) => await getOnboardingStatus.Get();

    [HttpPost("set-accepted-terms")]
    public async Task SetAcceptedTerms([FromServices] SetAcceptedTerms setAcceptedTerms) =>
        await setAcceptedTerms.Set();

    [HttpPost("set-viewed-welcome")]
    public async Task SetViewedWelcome([FromServices] SetViewedWelcome setViewedWelcome) =>
        await setViewedWelcome.Set();

    [HttpPost("set-viewed-ad")]
    public async Task SetViewedAd([FromServices] SetViewedAd setViewedAd) => await setViewedAd.Set();

    [HttpPost("set-viewed-suggestions")]
    public async Task<SetViewedSuggestions.Response> SetViewedSuggestions(
        [FromServices] SetViewedSuggestions setViewedSuggestions,
        [FromBody] SetViewedSuggestions.Payload payload
    ) => await setViewedSuggestions.Set(payload);

    [HttpGet("render-ad")]
    [EndpointType(EndpointType.Blob)]
    public async Task<ActionResult> RenderAd()
    {
        // First throws InvalidOperationException when no embedded ad is named default.html, so a
        // missing resource fails the request instead of returning 404.
        var file = InspectorResourceManager.GetAds().First(x => x.Name == "default.html");

        var res = new ContentDisposition { FileName = file.Name, Inline = true };

        Response.Headers.ContentDisposition = res.ToString();
        // Served inline as text/html so the client can show the ad page directly.
        return new FileContentResult(file.Bytes, "text/html");
    }
}

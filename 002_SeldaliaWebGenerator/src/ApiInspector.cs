/*
 * Turns the ASP.NET Core API explorer's descriptions into ApiEntry records, one per accepted
 * controller action. Each description runs through a chain of checks in order, and the first
 * failing check logs a warning with the relative path and skips it. Surviving entries carry a path
 * with one leading slash, the HTTP method and an endpoint type. They also carry a package id, the
 * single response type if any, and parameters mapped to Body or Query binding. The endpoint type
 * comes from the method unless an attribute overrides it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using System.Reflection;

namespace Seldalia.WebGenerator;

public class ApiInspector
{
	
	/// <summary>
	/// Any parameter whose source is not in this list is rejected further down; these are the
	/// sources MapBindingSource can map.
	/// </summary>
	private readonly List<BindingSource> _knownSources = [ BindingSource.Query, BindingSource.Body];
	/// <summary>
	/// Checked before the known-source test so the warning can name the offending source; UrlOnly
	/// endpoints skip this check.
	/// </summary>
	private readonly List<BindingSource> _blockedSources = [ BindingSource.Form, BindingSource.FormFile, BindingSource.Path, BindingSource.Custom, BindingSource.Header, BindingSource.ModelBinding ];

	private readonly IApiDescriptionGroupCollectionProvider _apiDescriptionProvider;
	private WarningStore _warningStore;

	public ApiInspector(IApiDescriptionGroupCollectionProvider apiDescriptionProvider, WarningStore warningStore) {
		_apiDescriptionProvider = apiDescriptionProvider;
		_warningStore = warningStore;
	}

	public List<ApiEntry> Extract()
	{
		var descriptors = _apiDescriptionProvider.ApiDescriptionGroups.Items
			.SelectMany(r => r.Items)
			.ToList();

		return GetApiEntries(descriptors);
	}

	public List<ApiEntry> GetApiEntries(List<ApiDescription> descriptors)
	{
		var apiEntries = new List<ApiEntry>();
		foreach (var descriptor in descriptors) {

			if (descriptor.ActionDescriptor is not ControllerActionDescriptor controllerActionDescriptor) {
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: not a controller action");
				continue;
			}

			var endpointTypeAttribute = controllerActionDescriptor.GetControllerActionAttribute<EndpointTypeAttribute>();
			if (endpointTypeAttribute?.Type == EndpointType.Ignored) {
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: endpoint explicitly ignored");
				continue;
			}

			var packageAttribute = controllerActionDescriptor.GetControllerActionAttribute<EndpointPackageAttribute>();
			// Without a package attribute the entry goes to WebgenConstants.DefaultPackageId; each
			// entry gets exactly one id here.
			var packageIds = new List<string> { packageAttribute?.PackageId ?? WebgenConstants.DefaultPackageId };
			
			if(descriptor.HttpMethod == null) {
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: no http method");
				continue;
			}
			
			// GET maps to Query and anything else to Mutation. An EndpointType attribute then
			// overrides that, so a POST marked UrlOnly becomes UrlOnly.
			var endpointType = descriptor.HttpMethod.ToUpper() == "GET" ? EndpointType.Query : EndpointType.Mutation;
			endpointType = endpointTypeAttribute?.Type ?? endpointType;

			// Zero response types are allowed and later give a null ReturnType.
			if (descriptor.SupportedResponseTypes.Count > 1) {
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: multiple response types");
				continue;
			}
			
			if(endpointType != EndpointType.UrlOnly && descriptor.ParameterDescriptions.Any(x => _blockedSources.Contains(x.Source))) {
				var blockedSource = descriptor.ParameterDescriptions.First(x => _blockedSources.Contains(x.Source)); 
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: blocked source param ({blockedSource.Source.DisplayName})");
				continue;
			}
			
			// Sources are compared as a set, so two Query params count once, while one Query plus
			// one Body param gives two and is skipped.
			var distinctSources = descriptor.ParameterDescriptions.Select(r => r.Source).Distinct().ToList();
			if (endpointType != EndpointType.UrlOnly && distinctSources.Count > 1) {
				var sources = String.Join(", ", distinctSources.Select(r => r.DisplayName));
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}, multiple sources: [{sources}]");
				continue;
			}

			if(descriptor.ParameterDescriptions.Where(r => r.Source == BindingSource.Body).Count() > 1) {
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: multiple body params");
				continue;
			}

			if(descriptor.ParameterDescriptions.Any(x => !_knownSources.Contains(x.Source))) {
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: unknown source param");
				continue;
			}

			// Rejects any parameter name containing a dot, such as ApiExplorer produces when it
			// flattens a complex parameter.
			if (descriptor.ParameterDescriptions.Any(x => x.Name.Contains('.')))
			{
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: nested param name");
				continue;
			}

			// Only the first HttpMethodActionConstraint is read; an action accepting both GET and
			// POST has two methods and is skipped.
			var preferredHttpMethods = controllerActionDescriptor.ActionConstraints?
				.OfType<HttpMethodActionConstraint>()
				.FirstOrDefault()?
				.HttpMethods;
			
			if (preferredHttpMethods != null && preferredHttpMethods.Count() > 1)
			{
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: multiple http methods");
				continue;
			}
			
			// Paths are compared after forcing one leading slash, so 'api/a' and '/api/a' collide.
			// The HTTP method is not part of the comparison, so a later action on the same route
			// with another method is skipped too.
			if (apiEntries.Any(x => x.Path == "/" + descriptor.RelativePath?.TrimStart('/')))
			{
				_warningStore.Add($"Skipping descriptor {descriptor.RelativePath}: duplicate path");
				continue;
			}
			
			// Parameter types come from each ParameterDescriptor. Binding comes from
			// MapBindingSource, which cannot throw here because the known-source check has already
			// passed.
			apiEntries.Add(new ApiEntry {
				Path = "/" + descriptor.RelativePath?.TrimStart('/'),
				ActionName = controllerActionDescriptor.ActionName,
				ControllerName = controllerActionDescriptor.ControllerName,
				HttpMethod = descriptor.HttpMethod,
				ReturnType = descriptor.SupportedResponseTypes.Count == 0 ? null : descriptor.SupportedResponseTypes[0].Type,
				EndpointType = endpointType,
				PackageIds = packageIds,
				Parameters = descriptor.ParameterDescriptions.Select(r => new ParameterEntry
				{
					Type = r.ParameterDescriptor.ParameterType, Name = r.Name, BindingType = MapBindingSource(r.Source)
				}).ToList()
			});
		}

		return apiEntries;
	}

	/// <summary>
	/// Only Body and Query get through the earlier checks, UrlOnly endpoints included, so any other
	/// source throws here.
	/// </summary>
	private BindingType MapBindingSource(BindingSource bindingSource)
	{
		if (bindingSource == BindingSource.Body)
		{
			return BindingType.Body;
		} else if (bindingSource == BindingSource.Query)
		{
			return BindingType.Query;
		}
		throw new NotSupportedException(bindingSource.Id);
	}
}

internal static class Ext
{
    /// <summary>
    /// Looks on the action method first and falls back to the controller class, so a method
    /// attribute overrides a controller one; returns null when neither has it.
    /// </summary>
    public static TAttr? GetControllerActionAttribute<TAttr>(this ControllerActionDescriptor cad) where TAttr: Attribute {
		 var ret =  cad.MethodInfo.GetCustomAttribute<TAttr>();
		 if(ret != null) {
			 return ret;
		 }
		 
		 return cad.ControllerTypeInfo.GetCustomAttribute<TAttr>();
    }

}

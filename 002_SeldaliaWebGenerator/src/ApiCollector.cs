/*
 * Builds the usable endpoint list: the inspector's entries have each return and parameter type
 * tracked and processed by the walker, then the filter drops disallowed entries.
 */
namespace Seldalia.WebGenerator;

public class ApiCollector
{
	private ApiInspector _apiInspector;

	private TypeWalker _typeWalker;
	private ApiFilter _apiFilter;
	
	public ApiCollector(ApiInspector apiInspector, TypeWalker typeWalker, ApiFilter apiFilter)
	{
		_apiInspector = apiInspector;
		_typeWalker = typeWalker;
		_apiFilter = apiFilter;
	}


	public List<ApiEntry> Collect()
	{
		var apiEntries = _apiInspector.Extract();
		
		foreach(var entry in apiEntries)
		{
			_typeWalker.Track(entry.ReturnType);
			foreach(var parameter in entry.Parameters)
			{
				_typeWalker.Track(parameter.Type);
			}
		}

		// Must run before Filter, which reads each type back from the walker's results.
		_typeWalker.Process();

		return _apiFilter.Filter(apiEntries);
	}
}

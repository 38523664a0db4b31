/*
 * Holds warnings in the order they were added. GetValues returns a copy.
 */
namespace Seldalia.WebGenerator;

public class WarningStore(){
    private readonly List<string> _store = [];

    public void Add(string warning)
    {
        _store.Add(warning);
    }
    
    public List<string> GetValues()
    {
        return _store.ToList();
    }
}

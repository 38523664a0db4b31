/*
 * Groups error messages of an enum-typed kind under string keys, one KeyedErrors per key. It
 * renders them as text with one line per key, followed by that key's messages, each tab-indented
 * on its own line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldalia.Utilities;

public class KeyedErrorList<T> where T : Enum
{
    public List<KeyedErrors<T>> Store { get; } = new ();
    
    public bool HasErrors => Store.Any();

    public void Add(string key, T type, string message)
    {
        // This is a linear search by key name. A new group is created only on the first error for
        // a key, so HasErrors becomes true with the first Add.
        var keyedErrors = Store.Where(r => r.Name == key).FirstOrDefault();
        if (keyedErrors == null)
        {
            keyedErrors = new KeyedErrors<T> { Name = key };
            Store.Add(keyedErrors);
        }

        keyedErrors.Errors.Add(new KeyedErrorEntry<T>
            { Message = message, Type = type });            
    }
    
    public override string ToString() => string.Join(Environment.NewLine, Store);
}

public class KeyedErrors<T> where T : Enum
{
    public required string Name { get; set; }
    public List<KeyedErrorEntry<T>> Errors { get; } = new();
    
    public override string ToString()
    {
        if (!Errors.Any()) return null;

        return $"{Name}: " + Errors.Select(r => r.Message).StrJoinPrefix(Environment.NewLine + "\t");
    }
}

public class KeyedErrorEntry<T> where T : Enum
{
    public required string Message { get; set; }
    
    public required T Type { get; set; }
}

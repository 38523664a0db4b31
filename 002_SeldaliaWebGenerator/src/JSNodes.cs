/*
 * Builds JavaScript source text from small C# node objects. The JS factory methods create nodes,
 * and each node renders itself in ToString. Each node passes its parts through
 * JSHelpers.Stringify, which quotes strings, turns dictionaries and anonymous objects into object
 * literals and otherwise uses a value's own ToString, so nodes nest inside each other. JSWriter
 * sends finished statements to a TextWriter, adding the semicolon and newline. Arrays, calls and
 * object literals switch to a one-item-per-line layout with raised writer depth when any item's
 * text spans lines.
 */
using System.Collections;

namespace Seldalia.WebGenerator;

/// <summary>
/// Factory shortcuts; each returns a new node, and nothing is rendered until that node's ToString
/// runs.
/// </summary>
public class JS
{
    public static JSObject Object(object definition)
    {
        return new JSObject(definition);
    }
    
    public static JSArray Array(params object[] args)
    {
        return new JSArray(args);
    }
    
    public static JSMethodCall Call(string methodName, params object[] args)
    {
        // Plain calls pass an empty generic list, so no angle brackets are written.
        return new JSMethodCall(methodName, false, [], args);
    }
    
    public static JSMethodCall CallGeneric(string methodName, List<string> types, params object[] args)
    {
        return new JSMethodCall(methodName, false, types, args);
    }
    
    public static JSMethodCall AsyncCallGeneric(string methodName, List<string> types, params object[] args)
    {
        return new JSMethodCall(methodName, true, types, args);
    }
    
    public static JSMethodCall AsyncCall(string methodName, params object[] args)
    {
        return new JSMethodCall(methodName, true, [], args);
    }
    
    public static JSIdentifier Identifier(string identifier)
    {
        return new JSIdentifier(identifier);
    }
    
    public static JSLet Let(string lhs, object rhs)
    {
        return new JSLet(lhs, rhs);
    }
    
    public static JSConst Const(string lhs, object rhs)
    {
        return new JSConst(lhs, rhs);
    }
    
    public static JSAssignment Assign(string lhs, object rhs)
    {
        return new JSAssignment(lhs, rhs);
    }

    public static JSReturn Return(object val)
    {
        return new JSReturn(val);
    }

    public static JSRaw Raw(string val)
    {
        return new JSRaw(val);
    }
}

/// <summary>
/// Thin wrapper over a depth-aware TextWriter; the Let, Const, Assign and Return helpers all funnel
/// into Statement.
/// </summary>
public class JSWriter(TextWriter tw)
{
    public void IncreaseDepth()
    {
        tw.IncreaseDepth();
    }
    
    public void DecreaseDepth()
    {
        tw.DecreaseDepth();
    }
    
    public void Write(string text)
    {
        tw.Write(text);
    }

    public void Write(object obj)
    {
        tw.Write(obj);
    }

    public void WriteAligned(object obj)
    {
        tw.WriteAligned(obj);
    }

    public void WriteAligned(string text)
    {
        tw.WriteAligned(text);
    }

    public void Let(string lhs, object rhs)
    {
        Statement(JS.Let(lhs, rhs));
    }

    /// <summary>
    /// Identifier overloads use the identifier's name as the left-hand side, unquoted.
    /// </summary>
    public void Let(JSIdentifier lhs, object rhs)
    {
        Statement(JS.Let(lhs.ToString(), rhs));
    }

    public void Const(string lhs, object rhs)
    {
        Statement(JS.Const(lhs, rhs));
    }

    public void Const(JSIdentifier lhs, object rhs)
    {
        Statement(JS.Const(lhs.ToString(), rhs));
    }

    public void Assign(string lhs, object rhs)
    {
        Statement(JS.Assign(lhs, rhs));
    }

    public void Assign(JSIdentifier lhs, object rhs)
    {
        Statement(JS.Assign(lhs.ToString(), rhs));
    }

    public void Return(object val)
    {
        Statement(JS.Return(val));
    }

    /// <summary>
    /// Writes the node's text aligned and then the terminator, so Let("a", 1) yields let a = 1;
    /// followed by a newline.
    /// </summary>
    public void Statement(object statement)
    {
        tw.WriteAligned(statement);
        tw.Write(";\n");
    }
}

/// <summary>
/// Renders a call such as await get&lt;T&gt;('x', 2); isAsync adds the await prefix and generic
/// type names are joined inside angle brackets.
/// </summary>
public class JSMethodCall(string methodName, bool isAsync, List<string> genericParams, params object[] args)
{
    public override string ToString()
    {
        var tw = new TextWriter();

        if (isAsync)
        {
            tw.Write("await ");
        }
            
        tw.Write(methodName);

        if (genericParams.Any())
        {
            tw.Write("<");
            tw.Write(string.Join(", ", genericParams));
            tw.Write(">");
        }
        
        tw.Write('(');
        // A null args array is read as empty, and null arguments are dropped because Stringify
        // returns null for them.
        var argValues = (args ?? []).Select(JSHelpers.Stringify).Where(r => r is not null).ToArray();

        // A single multiline argument puts every argument on its own line, inside raised depth.
        var multiline = argValues.Any(x => x.Contains('\n'));
        if (multiline)
        {
            tw.Write("\n");
            tw.IncreaseDepth();
        }
        
        for (var i = 0; i < argValues.Length; i++)
        {
            tw.WriteAligned(argValues[i]);
            
            // Only items before the last get a separator; the last one closes the multiline block
            // by restoring depth, so IncreaseDepth and DecreaseDepth stay paired. With no
            // arguments the loop never runs and the result ends in just ().
            if (i < argValues.Length - 1)
            {
                if (multiline)
                {
                    tw.Write(",\n");
                }
                else
                {
                    tw.Write(", ");
                }

                continue;
            }
            
            if (multiline)
            {
                tw.Write("\n");
                tw.DecreaseDepth();
            }
        }
        
        tw.Write(')');

        return tw.ToString();
    }
}

/// <summary>
/// Follows the same layout rules as JSMethodCall, but with brackets: Array(1, "a") renders [1,
/// 'a'].
/// </summary>
public class JSArray(params object[] args)
{
    public override string ToString()
    {
        var tw = new TextWriter();
        tw.Write('[');
        var argValues = (args ?? []).Select(JSHelpers.Stringify).Where(r => r is not null).ToArray();

        var multiline = argValues.Any(x => x.Contains('\n'));
        if (multiline)
        {
            tw.Write("\n");
            tw.IncreaseDepth();
        }
        
        for (var i = 0; i < argValues.Length; i++)
        {
            tw.WriteAligned(argValues[i]);
            
            if (i < argValues.Length - 1)
            {
                tw.Write(multiline ? ",\n" : ", ");
                continue;
            }
            
            if (multiline)
            {
                tw.Write("\n");
                tw.DecreaseDepth();
            }
        }
        
        tw.Write(']');

        return tw.ToString();
    }
}

public class JSObject(object definition)
{
    public override string ToString()
    {
        var tw = new TextWriter();
        var properties = new Dictionary<string, object>();
        // Dictionary keys become property names through ToString; two keys with the same text make
        // ToDictionary throw.
        if (definition is IDictionary dict)
        {
            properties = dict.Keys.Cast<object>()
                .ToDictionary(x => x.ToString(), x => dict[x]);
        }
        else
        {
            // Other objects contribute their public instance properties, skipping those whose
            // value is null.
            properties = definition.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                .ToList().Select(x => new { x.Name, Value = x.GetValue(definition)})
                .Where(r => r.Value is not null)
                .ToDictionary(x => x.Name, x => x.Value);
        }

        var propStrings = properties.Select(x => new
        {
            x.Key,
            Value = x.Value,
            StringValue = JSHelpers.Stringify(x.Value)
        }).Where(r => r.StringValue is not null).ToArray();
        // Two or more properties always go multiline, so the single-line form holds at most one
        // property, e.g. { a: 1 }; no properties gives { }.
        var multiline = propStrings.Length > 1 || propStrings.Any(x => x.StringValue.Contains('\n'));
        
        tw.WriteAligned("{");
        
        if (multiline)
        {
            tw.WriteAligned("\n");
            tw.IncreaseDepth();
        }
        else
        {
            tw.Write(" ");
        }

        for (var i = 0; i < propStrings.Length; i++)
        {
            var prop = propStrings[i];
            
            // Shorthand: a JSIdentifier whose name equals its key, as in new { id =
            // JS.Identifier("id") }, is written as just id.
            if (prop.Value is JSIdentifier && prop.Key == prop.StringValue)
            {
                tw.WriteAligned(prop.StringValue);
            }
            else
            {
                tw.WriteAligned($"{prop.Key}: {prop.StringValue}");
            }
            
            // The comma separator is only reachable in the multiline case, since single-line
            // objects have one property or none.
            if (i < propStrings.Length - 1)
            {
                tw.Write(",\n");
                continue;
            }
            
            if (multiline)
            {
                tw.Write("\n");
                tw.DecreaseDepth();
            }
            else
            {
                tw.Write(" ");
            }
        }

        tw.WriteAligned("}");


        return tw.ToString();
    }
}

/// <summary>
/// If rhs is null, Stringify returns null, which interpolates as empty text and gives let x = .
/// </summary>
public class JSLet(string lhs, object rhs)
{
    public override string ToString()
    {
        return $"let {lhs} = {JSHelpers.Stringify(rhs)}";
    }
}

public class JSConst(string lhs, object rhs)
{
    public override string ToString()
    {
        return $"const {lhs} = {JSHelpers.Stringify(rhs)}";
    }
}

public class JSAssignment(string lhs, object rhs)
{
    public override string ToString()
    {
        return $"{lhs} = {JSHelpers.Stringify(rhs)}";
    }
}

public class JSReturn(object val)
{
    public override string ToString()
    {
        return $"return {JSHelpers.Stringify(val)}";
    }
}

/// <summary>
/// Renders its name verbatim, so passing one as a value yields a bare reference rather than a
/// quoted string.
/// </summary>
public class JSIdentifier(string name)
{
    public override string ToString()
    {
        return name;
    }
}

public class JSRaw(string val)
{
    public override string ToString()
    {
        return val;
    }
}

public static class JSHelpers
{
    public static string Stringify(object obj)
    {
        if (obj is null)  return null;
        // Anonymous objects are recognized by their runtime type name containing AnonymousType.
        if (obj.GetType().Name.Contains("AnonymousType") || obj is IDictionary)
        {
            return JS.Object(obj).ToString();
        }
        // Backslashes are escaped before quotes so the added escape backslashes are not doubled:
        // it's becomes 'it\'s'.
        if (obj is string val) return $"'{val.Replace("\\", "\\\\").Replace("'", "\\'")}'";
        // Nodes fall through to here, so nested nodes render through their own ToString.
        return obj.ToString();
    }
}

/*
 * Builds text in a buffer with an indent depth of two spaces per level. Only WriteAligned and
 * WriteWithIndent apply the indent; Write and AppendLine append as given.
 */
using System.Text;

namespace Seldalia.WebGenerator;

public class TextWriter
{
    private readonly StringBuilder _sb = new();
    private int _depth = 0;
 
    public void IncreaseDepth() => _depth++;
    public void DecreaseDepth() => _depth--;
    public void Write(string text)
    {
        _sb.Append(text);
    }
    
    public void Write(object obj)
    {
        _sb.Append(obj);
    }
 
    public void WriteAligned(object obj) => WriteAligned(obj.ToString());
    
    public void WriteAligned(string text)
    {
        // Each line ending becomes '\n', and no newline is added after the last line. Blank lines
        // get no indent. Example: depth 2, "a\n\nb" gives "    a\n\n    b".
        var lines = text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++) {
            var line = lines[i];
            if (!string.IsNullOrWhiteSpace(line)) {
                _sb.Append(new string(' ', _depth * 2));    
            }
            _sb.Append(line);
            if (i < lines.Length - 1) {
                _sb.Append('\n');
            }
        }
    }

    /// <summary>
    /// The start and end are written at the current depth and the body one level deeper. The depth
    /// is back where it was once the call returns.
    /// </summary>
    public void WriteWithIndent(string start, Action bodyWriter, string end)
    {
        WriteAligned(start);
        IncreaseDepth();
        bodyWriter();
        DecreaseDepth();
        WriteAligned(end);
    }
 
    public void Clear()
    {
        _sb.Clear();
    }
 
    public void AppendLine()
    {
        _sb.Append('\n');
    }
 
    /// <summary>
    /// Only the buffer is reset; the depth keeps its value.
    /// </summary>
    public string GetAndClear()
    {
        var str = _sb.ToString();
        _sb.Clear();
        return str;
    }
 
    public string GetString()
    {
        return _sb.ToString();
    }
 
    public override string ToString()
    {
        return GetString();
    }
}

/*
 * StringWriter that reports UTF-8 as its Encoding, which XML writers read for their declaration.
 */
using System.Text;

namespace Seldalia.Utilities;

public sealed class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}

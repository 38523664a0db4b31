// Stand-in for the UblSharp library (not served by NuGet): the UBL 2.1 unqualified data types
// that carry the basic (cbc) values, each an XML text value plus its attributes.
// Written from its callers in 003_SeldaliaEnvoice; only the members and conversions they use are
// here. A conversion from a null string gives a null value, so the element is left out.
using System.Xml.Serialization;

namespace UblSharp.UnqualifiedDataTypes;

public class AmountType
{
    [XmlAttribute] public string currencyID { get; set; }
    [XmlText] public decimal Value { get; set; }

    public static implicit operator AmountType(decimal value) => new() { Value = value };
}

public class QuantityType
{
    [XmlAttribute] public string unitCode { get; set; }
    [XmlText] public decimal Value { get; set; }

    public static implicit operator QuantityType(decimal value) => new() { Value = value };
}

public class NumericType
{
    [XmlText] public decimal Value { get; set; }

    public static implicit operator NumericType(decimal value) => new() { Value = value };
}

public class PercentType
{
    [XmlText] public decimal Value { get; set; }

    public static implicit operator PercentType(decimal value) => new() { Value = value };
}

public class IndicatorType
{
    [XmlText] public bool Value { get; set; }

    public static implicit operator IndicatorType(bool value) => new() { Value = value };
}

/// <summary>An xs:date value (yyyy-MM-dd); the time of day is not written.</summary>
public class DateType
{
    [XmlText(DataType = "date")] public DateTime Value { get; set; }

    public static implicit operator DateType(DateTime value) => new() { Value = value };
    public static implicit operator DateType?(DateTime? value) => value is null ? null : new() { Value = value.Value };
}

public class IdentifierType
{
    [XmlAttribute] public string schemeID { get; set; }
    [XmlText] public string Value { get; set; }

    public static implicit operator IdentifierType?(string? value) => value is null ? null : new() { Value = value };
    public static implicit operator string?(IdentifierType? value) => value?.Value;
}

public class CodeType
{
    [XmlAttribute] public string listID { get; set; }
    [XmlAttribute] public string listVersionID { get; set; }
    [XmlText] public string Value { get; set; }

    public static implicit operator CodeType?(string? value) => value is null ? null : new() { Value = value };
    public static implicit operator string?(CodeType? value) => value?.Value;
}

public class TextType
{
    [XmlText] public string Value { get; set; }

    public static implicit operator TextType?(string? value) => value is null ? null : new() { Value = value };
    public static implicit operator string?(TextType? value) => value?.Value;
}

public class NameType
{
    [XmlText] public string Value { get; set; }

    public static implicit operator NameType?(string? value) => value is null ? null : new() { Value = value };
    public static implicit operator string?(NameType? value) => value?.Value;
}

/// <summary>Base64 content of an embedded file; __Value is null when the element had no content.</summary>
public class BinaryObjectType
{
    [XmlAttribute] public string mimeCode { get; set; }
    [XmlAttribute] public string filename { get; set; }
    [XmlText(DataType = "base64Binary")] public byte[]? __Value;
    [XmlIgnore] public byte[] Value { get => __Value ??= []; set => __Value = value; }
}

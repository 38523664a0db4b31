/*
 * Extension readers that pull typed values from child elements of LINQ to XML elements or, in a
 * few overloads, from XmlNode through XPath. The required readers go through ReadElementString and
 * throw when the element is absent. The Opt readers go through ReadElementOptString, return null
 * when the element is absent or its text is empty, and otherwise parse the text. GetXml turns an
 * XmlDocument back into a string.
 */
#nullable enable

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Seldalia.Utilities
{
    public static class XmlUtils
    {
        public static string? ReadElementOptString(this XElement node, string selector)
        {
            // Elements(selector) looks only at direct children and turns the selector into a name
            // with no namespace, so namespaced or deeper elements are not found; the XmlNode
            // overloads take an XPath expression instead.
            XElement? s = node.Elements(selector).FirstOrDefault();
            return s?.Value;
        }

        public static string ReadElementString(this XElement node, string selector)
        {
            XElement? s = node.Elements(selector).FirstOrDefault();
            if (s == null)
            {
                throw new Exception("Could not find element for query: " + selector);
            }

            return s.Value;
        }

        public static string ReadElementString(this XmlNode node, string selector)
        {
            XmlNode? s = node.SelectSingleNode(selector);
            if (s == null)
            {
                throw new Exception("Could not find element for query: " + selector);
            }

            return s.InnerText;
        }

        public static string? ReadElementOptString(this XmlNode node, string selector)
        {
            XmlNode? s = node.SelectSingleNode(selector);
            return s?.InnerText;
        }

        public static int ReadElementInt(this XElement node, string selector)
        {
            // int.Parse and decimal.Parse here use the current culture, so whether "," or "." is
            // the decimal separator depends on the thread's culture; empty text throws
            // FormatException.
            return int.Parse(node.ReadElementString(selector));
        }

        public static int ReadElementInt(this XmlNode node, string selector)
        {
            return int.Parse(node.ReadElementString(selector));
        }

        public static int? ReadElementOptInt(this XElement node, string selector)
        {
            string? str = node.ReadElementOptString(selector);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            return int.Parse(str);
        }

        public static bool ReadElementYesNo(this XElement node, string selector)
        {
            string str = node.ReadElementString(selector);
            // Compared after upper-casing, so "Da", "da" and "DA" all read as true, and "Nu" in
            // any case reads as false.
            if (!new[] { "DA", "NU" }.Contains(str.ToUpper()))
            {
                throw new Exception("Unrecognized boolean value \"" + str + "\"");
            }

            return str.ToUpper() == "DA";
        }

        public static bool? ReadElementOptYesNo(this XElement node, string selector)
        {
            string? str = node.ReadElementOptString(selector);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // Unlike the required reader, this check is case-sensitive: only "Da" and "Nu" pass,
            // so "DA" throws.
            if (!new[] { "Da", "Nu" }.Contains(str))
            {
                throw new Exception("Unrecognized boolean value \"" + str + "\"");
            }

            return str == "Da";
        }

        public static decimal ReadElementDecimal(this XElement node, string selector)
        {
            return decimal.Parse(node.ReadElementString(selector));
        }

        public static decimal? ReadElementOptDecimal(this XElement node, string selector)
        {
            string? str = node.ReadElementOptString(selector);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            return decimal.Parse(str);
        }

        public static decimal? TryReadElementOptDecimal(this XElement node, string selector)
        {
            string? str = node.ReadElementOptString(selector);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // Text that does not parse as a decimal gives null here, where ReadElementOptDecimal
            // would throw.
            if (decimal.TryParse(str, out decimal value))
            {
                return value;
            }

            return null;
        }

        public static DateOnly ReadElementDate(this XElement node, string selector)
        {
            // In ParseExact, d and M accept one or two digits, so dotted dates with a one- or
            // two-digit day and month all parse, while the dash form needs a two-digit day and
            // month; any other separator or a time part throws FormatException.
            return DateOnly.ParseExact(node.ReadElementString(selector), new[] { "dd.MM.yyyy", "d.MM.yyyy", "d.M.yyyy", "dd-MM-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static DateOnly? ReadElementOptDate(this XElement node, string selector)
        {
            string? str = node.ReadElementOptString(selector);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            return DateOnly.ParseExact(str, new[] { "dd.MM.yyyy", "d.MM.yyyy", "d.M.yyyy", "dd-MM-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string GetXml(this XmlDocument xmlDoc)
        {
            using var sw = new StringWriter();
            // XmlTextWriter adds no indentation; the document's own declaration node, if it has
            // one, is written along with its other children.
            using var xw = new XmlTextWriter(sw);
            xmlDoc.WriteTo(xw);
            return sw.ToString();
        }
    }
}

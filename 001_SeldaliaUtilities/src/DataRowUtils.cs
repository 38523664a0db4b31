/*
 * Typed readers for one DataRow column, each indexing the row by name and converting the value. A
 * column name the table lacks makes the indexer throw an ArgumentException whose message says it
 * does not belong to table; each reader turns that into MissingColumnException carrying the name,
 * and rethrows any other ArgumentException unchanged. Conversion errors pass through as they are,
 * such as InvalidCastException for DBNull in the numeric, boolean and date readers.
 */
using System;
using System.Data;

namespace Seldalia.Utilities
{
    public static class DataRowUtils
    {
        public static string? ReadStr(this DataRow row, string key)
        {
            try
            {
                object? val = row[key];

                // Floating values become text in the current culture; DBNull and any other
                // non-string type, an int for example, come back as null through the "as" cast.
                if (val is Double or Single)
                {
                    //HACK: Single and Double are seen as COALESCE data return columns by the provider.
                    return val.ToString();
                }
                else
                {
                    return val as string;
                }
            }
            catch (ArgumentException e)
            {
                if (e.Message.Contains("does not belong to table"))
                {
                    throw new MissingColumnException(key, e);
                }
                else
                {
                    throw;
                }
            }
        }

        public static int ReadInt(this DataRow row, string key)
        {
            try
            {
                // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5
                // reads as 2 and 3.5 as 4.
                return Convert.ToInt32(row[key]);
            }
            catch (ArgumentException e)
            {
                if (e.Message.Contains("does not belong to table"))
                {
                    throw new MissingColumnException(key, e);
                }
                else
                {
                    throw;
                }
            }
        }

        public static bool ReadBoolean(this DataRow row, string key)
        {
            try
            {
                // Any nonzero number reads as true, so 1 and -1 both give true and 0 gives false;
                // text such as "true" fails inside Convert.ToInt32 with FormatException.
                return Convert.ToInt32(row[key]) != 0;
            }
            catch (ArgumentException e)
            {
                if (e.Message.Contains("does not belong to table"))
                {
                    throw new MissingColumnException(key, e);
                }
                else
                {
                    throw;
                }
            }
        }

        public static decimal ReadDecimal(this DataRow row, string key)
        {
            try
            {
                return Convert.ToDecimal(row[key]);
            }
            catch (ArgumentException e)
            {
                if (e.Message.Contains("does not belong to table"))
                {
                    throw new MissingColumnException(key, e);
                }
                else
                {
                    throw;
                }
            }
        }

        public static DateOnly ReadDate(this DataRow row, string key)
        {
            try
            {
                return Convert.ToDateTime(row[key]).ToDateOnly();
            }
            catch (ArgumentException e)
            {
                if (e.Message.Contains("does not belong to table"))
                {
                    throw new MissingColumnException(key, e);
                }
                else
                {
                    throw;
                }
            }
        }
    }

    public class MissingColumnException : Exception
    {
        public string ColumnName { get; }

        public MissingColumnException(string columnName, Exception innerException)
            : base($"Column '{columnName}' is missing", innerException)
        {
            ColumnName = columnName;
        }
    }
}

/*
 * Splits the whole text into records of raw fields first. Read then pairs each later record with
 * the trimmed header names and turns each field into an int, a float or the string, tried in that
 * order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Reads CSV text whose first row names the columns. Each following row becomes a dictionary from column
/// name to value: an int or a float when the field is a number, otherwise the string. Quoted fields may
/// hold commas, line breaks and doubled quotes. Missing trailing fields read as empty strings.
/// </summary>
public static class CSVReader
{
    public static List<Dictionary<string, object>> Read(string text)
    {
        var result = new List<Dictionary<string, object>>();
        if (string.IsNullOrEmpty(text))
        {
            return result;
        }

        List<List<string>> records = SplitRecords(text);
        if (records.Count == 0)
        {
            return result;
        }

        List<string> header = records[0];
        for (int h = 0; h < header.Count; h++)
        {
            // Only header names are trimmed; field values keep their spaces, though int.TryParse
            // with NumberStyles.Integer still reads " 3" as 3.
            header[h] = header[h].Trim();
        }

        for (int r = 1; r < records.Count; r++)
        {
            List<string> fields = records[r];
            // A bare line break gives a record of one empty field, which is skipped; a line of
            // only commas is kept as a row of empty strings.
            if (fields.Count == 1 && fields[0].Length == 0)
            {
                continue; // blank line
            }

            var row = new Dictionary<string, object>();
            // Fields past the header count are dropped. With duplicate header names, the later
            // column overwrites the earlier one.
            for (int c = 0; c < header.Count; c++)
            {
                string field = c < fields.Count ? fields[c] : "";
                row[header[c]] = ParseValue(field);
            }
            result.Add(row);
        }
        return result;
    }

    static object ParseValue(string field)
    {
        int intValue;
        // Integers are tried first so "42" stays an int; "4.2" or "1e3" falls through to the float
        // parse.
        if (int.TryParse(field, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
        {
            return intValue;
        }

        float floatValue;
        // NaN and infinity are refused, so text such as "NaN" stays a string; an empty field fails
        // both parses and stays empty.
        if (float.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)
            && !float.IsNaN(floatValue) && !float.IsInfinity(floatValue))
        {
            return floatValue;
        }
        return field;
    }

    static List<List<string>> SplitRecords(string text)
    {
        var records = new List<List<string>>();
        var fields = new List<string>();
        var field = new StringBuilder();
        bool inQuotes = false;
        int i = 0;

        // text is not empty here, because Read returns early on null or empty input.
        if (text[0] == '\uFEFF')
        {
            i = 1; // byte order mark
        }

        for (; i < text.Length; i++)
        {
            char ch = text[i];
            if (inQuotes)
            {
                if (ch == '"')
                {
                    // Inside quotes, a doubled quote is one literal quote; e.g. the field "say
                    // ""hi""" gives say "hi".
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        // A closing quote only ends quoting; any characters after it join the same
                        // field.
                        inQuotes = false;
                    }
                }
                else
                {
                    field.Append(ch);
                }
                continue;
            }

            switch (ch)
            {
                // A quote starts quoting anywhere in a field, not only at its start, and the quote
                // itself is not kept.
                case '"':
                    inQuotes = true;
                    break;
                case ',':
                    fields.Add(field.ToString());
                    field.Length = 0;
                    break;
                case '\r':
                case '\n':
                    // CRLF counts as one break, and a lone CR or LF also ends a record.
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    fields.Add(field.ToString());
                    field.Length = 0;
                    records.Add(fields);
                    fields = new List<string>();
                    break;
                default:
                    field.Append(ch);
                    break;
            }
        }

        // Text without a final line break still gives its last record; after a trailing break
        // nothing extra is added.
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString());
            records.Add(fields);
        }
        return records;
    }
}

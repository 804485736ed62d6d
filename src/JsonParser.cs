/*
 * Parses JSON text into plain .NET values: objects become Dictionary<string, object>, arrays
 * List<object>, whole numbers long, other numbers double, and true, false and null their C#
 * counterparts. Every reader is an extension on the source string that starts with the shared ref
 * index i on its token's first character and leaves i just past the token. One StringBuilder is
 * passed down and cleared by each string or number read. ParseArray and ParseObject loop over the
 * characters and recurse through ParseValue for nested values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

internal static class JsonParser
{
    /// <summary>
    /// Enters with i on '['. Commas and white space are skipped without checking their order, and
    /// if the text ends before ']' the items read so far are returned rather than an error raised.
    /// </summary>
    internal static List<object> ParseArray(this string json, ref int i, StringBuilder s, Dictionary<string, object> token)
    {
        i++;
        var arr = new List<object>();
        while (i < json.Length) {
            switch (json[i]) {
                case ',': {
                    i++;
                    break;
                }
                case '"': {
                    arr.Add(json.ParseString(ref i, s));
                    break;
                }
                case ']': {
                    i++;
                    return arr;
                }
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                case '\b':
                case '\f': {
                    i++;
                    break;
                }
                default: {
                    arr.Add(json.ParseValue(json[i], ref i, s, token, arr));
                    break;
                }
            }
        }
        return arr;
    }

    /// <summary>
    /// Enters with i on '{'. bKey says whether the next quoted string is a key, before ':', or a
    /// value, after it; a comma switches back to expecting a key. Non-string values go under the
    /// last key read, and a repeated key makes Dictionary.Add throw ArgumentException, so
    /// {"a":1,"a":2} fails.
    /// </summary>
    internal static Dictionary<string, object> ParseObject(this string json, ref int i, StringBuilder s, List<object> token)
    {
        i++;
        var obj = new Dictionary<string, object>();
        string key = string.Empty;
        var bKey = true;
        while (i < json.Length) {
            switch (json[i]) {
                case ',': {
                    bKey = true;
                    key = string.Empty;
                    i++;
                    break;
                }
                case ':': {
                    bKey = false;
                    i++;
                    break;
                }
                case '}': {
                    i++;
                    return obj;
                }
                case '"': {
                    if (bKey) {
                        key = json.ParseString(ref i, s);
                    }
                    else {
                        obj.Add(key, json.ParseString(ref i, s));
                    }

                    break;
                }
                case '\t':
                case '\r':
                case '\n':
                case '\b':
                case '\f':
                case ' ': {
                    i++;
                    break;
                }
                default: {
                    obj.Add(key, json.ParseValue(json[i], ref i, s, obj, token));
                    break;
                }
            }
        }

        // Reached only when the text ends before the closing '}'.
        throw new FormatException("end of json string" + "{}");
    }

    /// <summary>
    /// Checks the three or four letters after 't' or 'f' in place and advances i past the literal;
    /// a literal cut off at the end of the text throws IndexOutOfRangeException instead of
    /// FormatException.
    /// </summary>
    private static bool ParseBool(this string json, ref int i, bool istrue)
    {
        if (istrue) {
            if (json[i + 1] == 'r' && json[i + 2] == 'u' && json[i + 3] == 'e') {
                i += 4;
                return true;
            }
        }
        else {
            if (json[i + 1] == 'a' && json[i + 2] == 'l' && json[i + 3] == 's' && json[i + 4] == 'e') {
                i += 5;
                return false;
            }
        }

        throw new FormatException("invalid json bool token " + "[" + json[i] + json[i + 1] + json[i + 2] + json[i + 3] +
                                  "]" + " [{-}]");
    }

    /// <summary>
    /// Picks a reader from the first character alone; anything other than t, f, n, '{' or '[', such
    /// as a digit or minus sign, goes to ParseNumber.
    /// </summary>
    private static object ParseValue(this string json, char ch, ref int i, StringBuilder s, Dictionary<string, object> obj,
                                     List<object> arr)
    {
        object res;
        switch (ch) {
            case 't':
                res = ParseBool(json, ref i, true);
                break;
            case 'f':
                res = ParseBool(json, ref i, false);
                break;
            case 'n':
                res = ParseNull(json, ref i);
                break;
            case '{':
                res = ParseObject(json, ref i, s, arr);
                break;
            case '[':
                res = ParseArray(json, ref i, s, obj);
                break;
            default:
                res = ParseNumber(json, ref i, s);
                break;
        }

        return res;
    }

    private static object ParseNull(this string json, ref int i)
    {
        if (json[i + 1] == 'u' && json[i + 2] == 'l' && json[i + 3] == 'l') {
            i += 4;
            return null;
        }

        throw new FormatException("invalid json null token " + "[" + json[i] + json[i + 1] + json[i + 2] + json[i + 3] +
                                  "]" + " [{-}]");
    }

    /// <summary>
    /// Collects characters up to a comma, '}', ']', space, newline or carriage return, then tries
    /// long before double: "42" yields long 42, while "4.2e1" and "9223372036854775808", which
    /// exceeds long, yield doubles.
    /// </summary>
    private static object ParseNumber(this string json, ref int i, StringBuilder s)
    {
        s.Clear();
        while (i < json.Length) {
            // Tab is not a stop character, so a tab right after a number stays in the token, where
            // TryParse accepts it as trailing white space.
            if (json[i] == ',' || json[i] == '}' || json[i] == ']' || json[i] == ' ' || json[i] == '\n' ||
                json[i] == '\r') {
                break;
            }

            s.Append(json[i]);
            i++;
        }

        var numStr = s.ToString();

        if (long.TryParse(numStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)) {
            return v;
        }

        if (double.TryParse(numStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) {
            return d;
        }

        throw new FormatException("invalid json numeric token " + numStr + " [{-}]");
    }

    /// <summary>
    /// Enters with i on the opening quote and leaves it just past the closing one; unescaped
    /// characters, raw newlines included, are copied unchanged.
    /// </summary>
    private static string ParseString(this string json, ref int i, StringBuilder s)
    {
        s.Clear();
        i++;
        while (i < json.Length) {
            switch (json[i]) {
                case '"': {
                    i++;
                    return s.ToString();
                }
                case '\\': {
                    // \b \f \n \r \t and \uXXXX become the characters they name; any other
                    // escaped character, such as \" or \\, stands for itself.
                    i++;
                    var control = "bfnrt".IndexOf(json[i]);
                    if (json[i] == 'u') {
                        s.Append((char)int.Parse(json.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                    }
                    else {
                        s.Append(control >= 0 ? "\b\f\n\r\t"[control] : json[i]);
                    }

                    break;
                }
                default: {
                    s.Append(json[i]);
                    break;
                }
            }

            i++;
        }

        // Reached when the text ends before a closing quote.
        throw new FormatException($"invalid json string {s} [{{-}}]");
    }
}

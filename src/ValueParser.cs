using System;
using System.Globalization;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class ValueParser
{
    /// <summary>
    /// Splits at the first separator only, so "Host: a:80" gives "Host" and "a:80". Both parts
    /// are trimmed; text without the separator comes back as one part.
    /// </summary>
    public static string[] Split(string text, char separator)
    {
        return text.Split(separator, 2, StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// Parses text into a primitive type or a string. A null provider means the current culture.
    /// Text that does not parse gives false and null.
    /// </summary>
    public static bool TryParse(string text, Type type, out object value, IFormatProvider provider)
    {
        try
        {
            value = Convert.ChangeType(text, type, provider ?? CultureInfo.CurrentCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
        {
            value = null;
            return false;
        }
    }
}

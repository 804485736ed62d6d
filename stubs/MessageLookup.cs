// Stand-in for the program's own string table, which the first commit reads by number and keeps
// hidden from a reader. It decodes nothing: each id comes back as its own decimal digits.
using System.Globalization;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class MessageLookup
{
    public static string DecodeString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}

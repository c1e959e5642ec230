// Stand-in for the program's string table, which isn't here. It decodes nothing: each id comes back
// as its own digits.
using System.Globalization;

public static class StringDecoder
{
    public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}

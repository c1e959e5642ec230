// Stand-in for the program's localized texts, which aren't here. It decodes nothing: each key comes
// back as it is.
public static class Localization
{
    public static string Retrieve(string key) => key;
}

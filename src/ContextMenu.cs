/// <summary>
/// Separates the user name from the password in the remembered-credentials file.
/// </summary>
public static class ContextMenu
{
    public const string HeaderSeperator = "\u001f";
}

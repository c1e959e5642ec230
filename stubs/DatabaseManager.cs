// Stand-in for the account service that signs users in. The service can't be had here and gates the
// program's use, so this stand-in refuses every sign-in.
public static class DatabaseManager
{
    public static void Initialize()
    {
    }

    public static bool IsAuthenticated() => false;

    public static bool? Authenticate(string user, string password, out string message)
    {
        message = null;
        return false;
    }
}

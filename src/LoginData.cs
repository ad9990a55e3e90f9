/*
 * Bundles a username, password and remember-me flag as one value.
 */
namespace RFLauncher
{
    public struct LoginData
    {
        public string username;
        public string password;
        public bool rememberMe;
    }
}

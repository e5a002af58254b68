/*
 * Names how the user signed in; it is stored on User.AuthProvider.
 */
namespace SYSAREN.Mobile.Constants
{
    public enum AuthProvider
    {
        SysarenAccount,
        Google,
        Facebook
    }
}

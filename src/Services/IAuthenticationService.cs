using System;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.Services
{
    /// <summary>
    /// A sign-in: AuthSucceeded once the account is stored, AuthFailed with the reason.
    /// </summary>
    public interface IAuthenticationService
    {
        event EventHandler AuthSucceeded;
        event EventHandler<string> AuthFailed;
        Task RequestAuthenticationAsync();
    }

    public interface IOAuthServiceGoogle : IAuthenticationService
    {
    }

    public interface IAuthenticationServiceFacebook : IAuthenticationService
    {
    }

    public interface IAuthenticationServiceSysaren : IAuthenticationService
    {
    }
}

// Stand-in for Unity's Authentication service (Unity.Services.Authentication): anonymous sign-in
// in this process, each giving a new player id.
using System;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        bool IsAuthorized { get; }
        string PlayerId { get; }
        Task SignInAnonymouslyAsync();
    }

    public static class AuthenticationService
    {
        private static readonly IAuthenticationService Service = new AnonymousAuthentication();

        public static IAuthenticationService Instance
        {
            get
            {
                UnityServices.EnsureInitialized("The authentication service");
                return Service;
            }
        }

        private sealed class AnonymousAuthentication : IAuthenticationService
        {
            public bool IsSignedIn => PlayerId != null;
            public bool IsAuthorized => IsSignedIn;
            public string PlayerId { get; private set; }

            public async Task SignInAnonymouslyAsync()
            {
                await Task.Yield();
                PlayerId = Guid.NewGuid().ToString("N").Substring(0, 28);
            }
        }
    }

    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(int errorCode, string message) : base(errorCode, message)
        {
        }
    }
}

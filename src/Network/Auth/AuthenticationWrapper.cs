/*
 * Signs the player in anonymously through the Unity Authentication service, keeping the outcome in
 * a static state shared by all callers. AuthenticateAsync returns at once when already
 * authenticated, polls an attempt already in progress, and otherwise starts a sign-in with
 * retries. SignInAnonymouslyAsync marks the state as Authenticating, retries with two-second
 * pauses, and ends with either Authenticated or Timeout.
 */
using System.Threading.Tasks;
using Enums;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

namespace Network.Auth
{

    public class AuthenticationWrapper {

        public static AuthenticationState AuthenticationState {get; private set;}= AuthenticationState.NotAuthenticated;

        public static async Task<AuthenticationState> AuthenticateAsync(int maxTries = 5) {
            if(AuthenticationState == AuthenticationState.Authenticated) 
                return AuthenticationState;

            // A second caller arriving during a sign-in waits for that attempt instead of starting
            // another.
            if(AuthenticationState == AuthenticationState.Authenticating)
            {
                Debug.LogWarning("Already authenticating");
                await AuthenticatingAsync();
                return AuthenticationState;
            }

            await SignInAnonymouslyAsync(maxTries);

            return AuthenticationState;
        }

        private static async Task<AuthenticationState> AuthenticatingAsync()
        {
             // Polls every 500 ms and returns the first state other than Authenticating or
             // NotAuthenticated; it can see Error during the pause before that state becomes
             // Timeout.
             while(AuthenticationState == AuthenticationState.Authenticating || AuthenticationState == AuthenticationState.NotAuthenticated)
            {
                await Task.Delay(500);
            }

            return AuthenticationState;
        }

        private static async Task SignInAnonymouslyAsync(int maxTries = 5)
        {
            AuthenticationState = AuthenticationState.Authenticating;

            int tries = 0;
            // An exception sets Error and ends the loop after its pause, so retries happen only
            // when a sign-in finishes without being both signed in and authorized; with maxTries 0
            // no attempt is made.
            while(AuthenticationState == AuthenticationState.Authenticating && tries < maxTries)
            {
                try
                {
                    await AuthenticationService.Instance.SignInAnonymouslyAsync();
                    if(AuthenticationService.Instance.IsSignedIn && AuthenticationService.Instance.IsAuthorized)
                    {
                        AuthenticationState = AuthenticationState.Authenticated;
                    }
                }
                catch(AuthenticationException exception) //Exception for authentication.
                {
                    AuthenticationState = AuthenticationState.Error;
                    Debug.LogError($"Error during authentication - AuthenticationException: {exception.Message}");
                }
                catch(RequestFailedException exception)
                {
                    AuthenticationState = AuthenticationState.Error;
                    Debug.LogError($"Error during authentication - RequestFailedException: {exception.Message}");
                    
                }
                catch (System.Exception exception) //Generic exception. Nothing is related with Unity Services.
                {
                    AuthenticationState = AuthenticationState.Error;
                    Debug.LogError($"Error during authentication: {exception.Message}");
                }

                tries++;
                // The pause also runs after a successful sign-in, so even success returns about
                // two seconds later.
                await Task.Delay(2000);
            }

            // Any state other than Authenticated, including Error, is replaced by Timeout here.
            if(AuthenticationState != AuthenticationState.Authenticated)
            {
                AuthenticationState = AuthenticationState.Timeout;
                Debug.Log($"Player was not signed in successfully after {maxTries} tries");
            }

        }

    }
}

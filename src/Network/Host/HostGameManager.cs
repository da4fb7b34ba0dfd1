using System.Threading.Tasks;
using Enums;
using Infrastructure;
using Network.Auth;
using Unity.Netcode;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace Network.Host
{
    /// <summary>
    /// Creates the lobby and starts the host: sign-in, a multiplayer session for four players, the
    /// network host, then the in-game scenes.
    /// </summary>
    public class HostGameManager
    {
        private const int MaxPlayers = 4;

        public async Task StartHostAsync(string lobbyName, bool useTestEnvironmentScene)
        {
            await UnityServices.InitializeAsync();
            AuthenticationState authenticationState = await AuthenticationWrapper.AuthenticateAsync();
            if (authenticationState != AuthenticationState.Authenticated)
            {
                Debug.LogError($"Host not started, player not authenticated: {authenticationState}");
                return;
            }

            try
            {
                IHostSession session = await MultiplayerService.Instance.CreateSessionAsync(
                    new SessionOptions() { Name = lobbyName, MaxPlayers = MaxPlayers });
                Debug.Log($"Lobby {session.Name} created with code {session.Code}");
            }
            catch (SessionException exception)
            {
                Debug.LogError($"Lobby not created: {exception.Message}");
                return;
            }

            if (!NetworkManager.Singleton.StartHost())
            {
                Debug.LogError("Host not started");
                return;
            }

            ScenesEventManager.Instance.InitializeGameScenes(useTestEnvironmentScene);
        }
    }
}

// Stand-in for Unity's Multiplayer Services (Unity.Services.Multiplayer): sessions are held in this
// process; creating one needs a signed-in player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;

namespace Unity.Services.Multiplayer
{
    public class SessionOptions
    {
        public string Name { get; set; }
        public int MaxPlayers { get; set; }
    }

    public interface ISession
    {
        string Id { get; }
        string Code { get; }
        string Name { get; }
        int MaxPlayers { get; }
    }

    public interface IHostSession : ISession
    {
    }

    public interface IMultiplayerService
    {
        IReadOnlyDictionary<string, ISession> Sessions { get; }
        Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions);
    }

    public class SessionException : Exception
    {
        public SessionException(string message) : base(message)
        {
        }
    }

    public static class MultiplayerService
    {
        private static readonly LocalSessions Service = new();

        public static IMultiplayerService Instance
        {
            get
            {
                UnityServices.EnsureInitialized("The multiplayer service");
                return Service;
            }
        }

        /// <summary>A new run of the game is in no session yet.</summary>
        internal static void Reset() => Service.Sessions.Clear();

        private sealed class LocalSessions : IMultiplayerService
        {
            private readonly Random _random = new();

            public Dictionary<string, ISession> Sessions { get; } = new();

            IReadOnlyDictionary<string, ISession> IMultiplayerService.Sessions => Sessions;

            /// <summary>
            /// The session is made and kept in this process with no network request, while Unity's
            /// service creates sessions on its servers. Here the only check is that the player is
            /// signed in.
            /// </summary>
            public async Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions)
            {
                await Task.Yield();
                if (!AuthenticationService.Instance.IsSignedIn) throw new SessionException("The player is not signed in");
                const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                var session = new Session(Guid.NewGuid().ToString(),
                    new string(Enumerable.Range(0, 6).Select(_ => letters[_random.Next(letters.Length)]).ToArray()),
                    sessionOptions.Name, sessionOptions.MaxPlayers);
                Sessions[session.Id] = session;
                return session;
            }
        }

        private sealed record Session(string Id, string Code, string Name, int MaxPlayers) : IHostSession;
    }
}

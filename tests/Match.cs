/*
 * Starts games the way a hosting player would, through the main menu, and gives tests short access
 * to the host and the HUD widgets. Parallel test runs are switched off for the whole assembly
 * because every test works on the same static engine, network and scene state.
 */
using Enums;
using Example;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A game started through the main menu, as a player hosting it would.</summary>
    public static class Match
    {
        /// <summary>
        /// Hosts a lobby named "Test lobby" and returns once the host's player and the HUD exist.
        /// The seed is set before hosting so that random choices made while hosting repeat from run
        /// to run.
        /// </summary>
        public static GameWorld Hosted(int seed = 0)
        {
            var world = GameWorld.Create();
            Random.InitState(seed);
            world.Menu.StartHostAsync();
            world.LobbyNameText.text = "Test lobby";
            // The first StartHostAsync only reveals the name field; hosting happens on this second
            // call, once the name is set.
            world.Menu.StartHostAsync();
            Assert.True(EngineLoop.RunUntil(() => GameWorld.PlayerOf(0) != null && GameWorld.Hud != null));
            EngineLoop.Frame(0.02f);
            return world;
        }

        /// <summary>Three remote players join team A's host, a knight unless told; the countdown has run.</summary>
        public static GameWorld Started(PlayerRole hostRole = PlayerRole.KNIGHT)
        {
            // The seed is the only input that changes the host, so seed 0 gives the knight host
            // and seed 1 the priest host these tests expect.
            var world = Hosted(hostRole == PlayerRole.KNIGHT ? 0 : 1);
            // Client 1 takes whichever team A role the host lacks, and clients 2 and 3 fill team B
            // with a knight and a priest, completing four players.
            GameWorld.RemotePlayerJoins(1, hostRole == PlayerRole.KNIGHT ? PlayerRole.PRIEST : PlayerRole.KNIGHT, GameTeam.A);
            GameWorld.RemotePlayerJoins(2, PlayerRole.KNIGHT, GameTeam.B);
            GameWorld.RemotePlayerJoins(3, PlayerRole.PRIEST, GameTeam.B);
            // Running 6.1 seconds goes past the five-second countdown, so movement is enabled for
            // everyone.
            EngineLoop.Run(6.1f);
            return world;
        }

        public static PlayerManager Host => GameWorld.PlayerOf(0);

        /// <summary>
        /// Bar, Text and Shown look up a HUD widget by its path under the HUD object. Shown reads
        /// whether the text component is enabled, not whether its object is active.
        /// </summary>
        public static float Bar(string path) => GameWorld.Find<UnityEngine.UI.Slider>(GameWorld.Hud, path).value;

        public static string Text(string path) => GameWorld.Find<TMPro.TMP_Text>(GameWorld.Hud, path).text;

        public static bool Shown(string path) => GameWorld.Find<TMPro.TMP_Text>(GameWorld.Hud, path).enabled;
    }
}

/*
 * Drives the lobby flow end to end: hosting from the menu, signing in, loading the in-game scene
 * group, giving joiners a team and role, the four-player countdown and disconnects. Each test
 * starts from GameWorld.Create or a Match helper. Scene builds and network work take effect only
 * as EngineLoop.Frame, Run or RunUntil advance time, so tests tick the loop before asserting.
 * Joining clients go through the private Join helper, which sets the joiner's client id to the
 * lobby size.
 */
using System;
using System.Linq;
using Enums;
using Example;
using Models.Models;
using Network.Auth;
using Player;
using UI;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Tests
{
    public class LobbyTests
    {
        [Fact]
        public void HostingFromTheMenuMakesTheLobbyAndTheHost()
        {
            // Hosting takes three presses. The first only reveals the lobby name field and
            // relabels the button, the second does nothing while the name is empty, and the third,
            // once a name is typed, creates the session and starts the host.
            var world = GameWorld.Create();
            world.Menu.StartHostAsync();
            Assert.True(world.LobbyNameText.gameObject.activeInHierarchy);
            Assert.Equal("Create Lobby", world.HostButtonText.text);

            world.Menu.StartHostAsync();
            // A tenth of a second is run so that an asynchronous start, had the empty name been
            // accepted, would have had time to make this a host.
            EngineLoop.Run(0.1f);
            Assert.False(NetworkManager.Singleton.IsHost);

            world.LobbyNameText.text = "Friday";
            world.Menu.StartHostAsync();
            // RunUntil returns false if the HUD never appears, so asserting on it turns a stuck
            // hosting flow into a clear failure instead of a later null reference.
            Assert.True(EngineLoop.RunUntil(() => GameWorld.Hud != null));
            // One more frame lets the HUD texts and the lobby entry catch up before they are read.
            EngineLoop.Frame(0.02f);
            var session = MultiplayerService.Instance.Sessions.Values.Single();
            // The session takes the typed name and a cap of four players, the same four that
            // appears in the counter text below.
            Assert.Equal(("Friday", 4), (session.Name, session.MaxPlayers));
            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.Equal("Alba", SceneManager.GetActiveScene().name);
            var entry = GameWorld.GameManager.GetPlayersInLobby().Single();
            // The host is client id 0 and becomes team A's first lobby entry.
            Assert.Equal((0ul, GameTeam.A), (entry.ClientId, entry.Team));
            Assert.Equal(entry.PlayerRole, Match.Host.PlayerRole);
            // The counter counts the host alone, and the lobby id text shows the session's join
            // code.
            Assert.Equal(new[] { "1/4", session.Code }, new[] { Match.Text("PlayerCounterText"), Match.Text("LobbyIdText") });
            Assert.True(GameWorld.Find<TMPro.TMP_Text>(GameWorld.Hud, "WaitingPlayersText").enabled);
        }

        [Fact]
        public void SignInNeedsTheServicesAndOtherwiseEndsInTimeout()
        {
            GameWorld.Create();
            // Both states are set through reflection because their setters are not public; this
            // puts the services back to uninitialized and authentication back to not signed in.
            typeof(UnityServices).GetProperty("State").SetValue(null, ServicesInitializationState.Uninitialized);
            typeof(AuthenticationWrapper).GetProperty("AuthenticationState").SetValue(null, AuthenticationState.NotAuthenticated);
            // With the services uninitialized, sign-in is expected to end in Timeout instead of
            // authenticating.
            Assert.Equal(AuthenticationState.Timeout, GameWorld.SignIn());

            // Once InitializeAsync has run, the same call authenticates and the service reports
            // itself signed in.
            UnityServices.InitializeAsync();
            Assert.Equal(AuthenticationState.Authenticated, GameWorld.SignIn());
            Assert.True(AuthenticationService.Instance.IsSignedIn);
        }

        [Fact]
        public void TheInGameSceneGroupIsAnnouncedOnceLoaded()
        {
            var world = GameWorld.Create();
            var raised = 0;
            world.OnInGameSceneLoaded.OnEventRaised += () => raised++;
            NetworkManager.Singleton.StartHost();
            // With the game scene's builder removed, LoadScene logs an error and returns without
            // building or switching the active scene, so this first InitializeGameScenes call must
            // not raise the loaded event.
            var alba = SceneManager.Builders["Alba"];
            SceneManager.Builders.Remove("Alba");
            Infrastructure.ScenesEventManager.Instance.InitializeGameScenes(false);
            SceneManager.Builders["Alba"] = alba;
            // With the builder back, the second call completes the group: the event fires exactly
            // once, and the game scene is active with a GameManager in it.
            Infrastructure.ScenesEventManager.Instance.InitializeGameScenes(false);
            Assert.Equal(1, raised);
            Assert.Equal("Alba", SceneManager.GetActiveScene().name);
            Assert.NotNull(GameWorld.GameManager);

            // The count reaches two only after a further frame, another InitializeGameScenes call
            // and a flag drop; the test checks the total, not which of these raised it.
            EngineLoop.Frame(0.02f);
            Infrastructure.ScenesEventManager.Instance.InitializeGameScenes(false);
            world.OnFlagDrop.RaiseEvent(GameTeam.A);
            Assert.Equal(2, raised);
        }

        [Fact]
        public void AScenesGroupCompletesOnlyWhenAllItsScenesAreIn()
        {
            // The group waits for "One" and "Two" and reports itself as "Group". A loaded scene
            // outside the group is ignored, and completion fires with the group's name only after
            // every member is reported.
            var group = new ScenesGroupLoading("Group", "One", "Two");
            string completed = null;
            group.OnScenesLoadingCompletion += name => completed = name;
            group.SceneLoaded("One");
            group.SceneLoaded("Unknown");
            Assert.Null(completed);
            group.SceneLoaded("Two");
            Assert.Equal("Group", completed);
        }

        [Fact]
        public void AJoinerGetsTheTeamAndRoleTheLobbyLacksAndSpawnsAtItsPoint()
        {
            var world = GameWorld.Create();
            // Team A already has a knight and a priest and team B a knight, so the joiner, client
            // 3, is expected to take the one missing slot: priest on team B.
            Join(world, (0, PlayerRole.KNIGHT, GameTeam.A), (1, PlayerRole.PRIEST, GameTeam.A), (2, PlayerRole.KNIGHT, GameTeam.B));
            var mine = GameWorld.GameManager.GetPlayersInLobby().Last();
            Assert.Equal((3ul, PlayerRole.PRIEST, GameTeam.B), (mine.ClientId, mine.PlayerRole, mine.Team));
            // The joiner's player object is named by role and team number and spawns at (-12,
            // 1.50, -12).
            Assert.Equal("PriestPlayer2", GameWorld.PlayerOf(3).WhoAmI);
            Assert.Equal("(-12.00, 1.50, -12.00)", GameWorld.PlayerOf(3).transform.position.ToString());
            // The 6.1 seconds covers the countdown that the fourth player starts, after which the
            // joiner's movement is switched on too.
            EngineLoop.Run(6.1f);
            Assert.True(GameWorld.PlayerOf(3).GetComponent<PlayerMovement>().enabled);
        }

        [Theory]
        [InlineData(PlayerRole.KNIGHT, GameTeam.A, PlayerRole.PRIEST, GameTeam.A)]
        [InlineData(PlayerRole.PRIEST, GameTeam.A, PlayerRole.KNIGHT, GameTeam.A)]
        [InlineData(PlayerRole.PRIEST, GameTeam.B, PlayerRole.KNIGHT, GameTeam.B)]
        public void JoinerRules(PlayerRole role, GameTeam team, PlayerRole expectedRole, GameTeam expectedTeam)
        {
            var world = GameWorld.Create();
            // A team A lobby is a lone host with the given role, so the joiner fills team A's
            // other role. A team B lobby has a full team A plus one team B player, so the joiner
            // fills team B's other role.
            var lobby = team == GameTeam.A
                ? new[] { (0ul, role, team) }
                : new[] { (0ul, PlayerRole.KNIGHT, GameTeam.A), (1ul, PlayerRole.PRIEST, GameTeam.A), (2ul, role, team) };
            Join(world, lobby);
            var mine = GameWorld.GameManager.GetPlayersInLobby().Last();
            Assert.Equal((expectedRole, expectedTeam), (mine.PlayerRole, mine.Team));
        }

        [Fact]
        public void AJoinerOnAnEmptyTeamBGetsARandomRole()
        {
            var world = GameWorld.Create();
            // With team B empty either role is free and the pick is random; seed 1 is expected to
            // give a priest.
            Random.InitState(1);
            Join(world, (0, PlayerRole.KNIGHT, GameTeam.A), (1, PlayerRole.PRIEST, GameTeam.A));
            var mine = GameWorld.GameManager.GetPlayersInLobby().Last();
            Assert.Equal((PlayerRole.PRIEST, GameTeam.B), (mine.PlayerRole, mine.Team));
        }

        private static void Join(GameWorld world, params (ulong, PlayerRole, GameTeam)[] lobby)
        {
            // The joiner's client id equals the number of players already listed, so three entries
            // make it client 3, right after ids 0 to 2.
            world.JoinAsClient((ulong)lobby.Length, lobby);
            Assert.Equal(AuthenticationState.Authenticated, AuthenticationWrapper.AuthenticationState);
            // A frame lets the join settle before the tests read the lobby.
            EngineLoop.Frame(0.02f);
        }

        [Fact]
        public void TheFourthPlayerStartsTheCountdownThatEnablesMovement()
        {
            // The host is client 0, a knight on team A; clients 1 and 2 then bring the lobby to
            // three of four.
            Match.Hosted();
            GameWorld.RemotePlayerJoins(1, PlayerRole.PRIEST, GameTeam.A);
            GameWorld.RemotePlayerJoins(2, PlayerRole.KNIGHT, GameTeam.B);
            EngineLoop.Frame(0.02f);
            Assert.Equal("3/4", Match.Text("PlayerCounterText"));
            // Below four players the countdown text stays disabled.
            Assert.False(GameWorld.Find<TMPro.TMP_Text>(GameWorld.Hud, "PlayerCountdownText").enabled);

            GameWorld.RemotePlayerJoins(3, PlayerRole.PRIEST, GameTeam.B);
            // The fourth join starts the countdown at 5 at once. Movement is still off at 5.9
            // seconds and on by 6.1, so it turns on between those two times.
            Assert.Equal("5", Match.Text("PlayerCountdownText"));
            Assert.Equal("PriestPlayer2", GameWorld.PlayerOf(3).WhoAmI);
            EngineLoop.Run(5.9f);
            Assert.False(Match.Host.GetComponent<PlayerMovement>().enabled);
            EngineLoop.Run(0.2f);
            Assert.True(Match.Host.GetComponent<PlayerMovement>().enabled);
        }

        [Fact]
        public void ADisconnectedClientLeavesTheLobbyAndTheDebugPanelListsTheRest()
        {
            Match.Started();
            // Client 5 connects and leaves without ever joining the lobby, which must not disturb
            // the list; client 2 then drops out of a full match.
            NetworkManager.Singleton.ConnectClient(5);
            NetworkManager.Singleton.DisconnectClient(5);
            NetworkManager.Singleton.DisconnectClient(2);
            EngineLoop.Frame(0.02f);
            // The leaver's player object is gone, and the lobby keeps the others in their order.
            Assert.Null(GameWorld.PlayerOf(2));
            Assert.Equal(new ulong[] { 0, 1, 3 }, GameWorld.GameManager.GetPlayersInLobby().Select(p => p.ClientId));
            var panel = Object.FindFirstObjectByType<UIDebug>();
            panel.ShowText();
            // ShowText writes each lobby entry as role, a dash and team, each followed by " | ",
            // so clients 0, 1 and 3 give this line.
            Assert.Equal("KNIGHT - A | PRIEST - A | PRIEST - B | ", GameWorld.Find<TMPro.TMP_Text>(panel, "DebugText").text);
        }

        [Fact]
        public void ATeamLookupForAnUnknownClientThrows()
        {
            Match.Hosted();
            // Client 9 was never in the lobby, and the lookup throws a plain Exception instead of
            // returning a default team.
            Assert.Throws<Exception>(() => GameWorld.GameManager.GetTeamByClientId(9));
        }
    }
}

/*
 * Plays full matches from Match.Started and checks the game itself: movement, animation and sound
 * from input, hammer damage, death and respawn, the knight's mask, carrying flags to a base,
 * ambient audio and networked spawns. Input goes through InputSystem.Press and Release, contact
 * through GameWorld.Touch and Leave, and remote clients' messages through
 * NetworkManager.DeliverRpc, with EngineLoop.Run advancing time between steps. Positions are
 * compared as formatted Vector3 strings, so each expected value must match to two decimals.
 */
using System.Linq;
using Enums;
using Example;
using Infrastructure;
using Managers;
using Player;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class PlayTests
    {
        [Fact]
        public void KeysMoveAndTurnThePlayerWithTheirAnimationsAndSounds()
        {
            // The host knight of team A starts at (12, 1.50, -12). One second of forward input
            // takes it to z = -9, three units per second, and a second of sprinting adds six,
            // twice the walking speed.
            Match.Started();
            var player = Match.Host;
            var animator = player.GetComponent<Animator>();
            InputSystem.Press("Player", "Move", new Vector2(0f, 1f));
            EngineLoop.Run(1f);
            Assert.Equal("(12.00, 1.50, -9.00)", player.transform.position.ToString());
            Assert.True(animator.GetBool("Walk") && GameWorld.IsPlaying("Walk"));
            InputSystem.Press("Player", "Sprint");
            EngineLoop.Run(1f);
            Assert.Equal("(12.00, 1.50, -3.00)", player.transform.position.ToString());
            Assert.True(animator.GetBool("Run") && GameWorld.IsPlaying("Run") && !animator.GetBool("Walk"));
            InputSystem.Release("Player", "Move");
            // With Move released, Look turns the player in place: a horizontal look of 90 held for
            // one second leaves it facing +x and back in the idle animation.
            InputSystem.Press("Player", "Look", new Vector2(90f, 0f));
            EngineLoop.Run(1f);
            Assert.Equal("(1.00, 0.00, 0.00)", player.transform.forward.ToString());
            Assert.True(animator.GetBool("Idle") && !animator.GetBool("Run"));
            InputSystem.Press("Player", "Jump");
            // The jump animation starts on the press itself, with no frame in between; after a
            // second of waiting, Attack plays the heavy attack and its sound.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));
            EngineLoop.Run(1f);
            InputSystem.Press("Player", "Attack");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("HeavyAttack") && GameWorld.IsPlaying("Attack"));
        }

        [Fact]
        public void HammerHitsLowerTheHealthBarUntilDeathAndThePlayerRespawnsAndPlaysAgain()
        {
            Match.Started();
            // The loop runs twice to show that the respawned player takes damage, dies and comes
            // back the same way.
            for (var death = 0; death < 2; death++)
            {
                // Match.Host is read again on each pass because the previous player object is
                // destroyed on death.
                var player = Match.Host;
                var hammer = GameWorld.PlayerOf(2).transform.Find("Hammer").gameObject;
                GameWorld.Touch(hammer, player.gameObject);
                // The first hit takes the bar from 100 to 75, so each hit costs 25 and the fourth
                // one kills.
                Assert.Equal(75, Match.Bar("HealthPlayerSlider"));
                for (var hit = 0; hit < 3; hit++) GameWorld.Touch(hammer, player.gameObject);
                EngineLoop.Run(0.1f);
                // A destroyed Unity object compares equal to null, which is how the death shows
                // here.
                Assert.True(player == null);
                Assert.Equal(100, Match.Bar("HealthPlayerSlider"));
                // The respawned host keeps the knight role and starts again at its spawn point
                // with a full bar.
                Assert.Equal((PlayerRole.KNIGHT, "(12.00, 1.50, -12.00)"), (Match.Host.PlayerRole, Match.Host.transform.position.ToString()));
                EngineLoop.Run(1f);
                // A second after respawn the countdown shows 4 and the waiting text is hidden; 5.1
                // more seconds re-enable movement.
                Assert.Equal(("4", true, false), (Match.Text("PlayerCountdownText"), Match.Shown("PlayerCountdownText"), Match.Shown("WaitingPlayersText")));
                EngineLoop.Run(5.1f);
                Assert.True(Match.Host.GetComponent<PlayerMovement>().enabled);
            }
            // Deaths do not remove anyone from the lobby.
            Assert.Equal(4, GameWorld.GameManager.GetPlayersInLobby().Count);
        }

        [Fact]
        public void APlayersOwnHammerDoesNotHurtIt()
        {
            Match.Started();
            var player = Match.Host.gameObject;
            // A hit from the host's own hammer leaves the bar full.
            GameWorld.Touch(player.transform.Find("Hammer").gameObject, player);
            Assert.Equal(100, Match.Bar("HealthPlayerSlider"));
        }

        [Fact]
        public void AKnightsMaskShowsTheOpponentsWhileItIsOn()
        {
            Match.Started();
            Assert.Empty(GameWorld.OpponentLayersShown());
            // Before the mask is used, the camera's culling mask leaves out the KnightHead1 layer
            // and includes PriestHead1.
            var mask = Object.FindFirstObjectByType<Camera>().cullingMask;
            Assert.Equal((0, 1), (mask >> LayerMask.NameToLayer("KnightHead1") & 1, mask >> LayerMask.NameToLayer("PriestHead1") & 1));
            // Interact toggles the mask: switched on, it shows all four team 2 layers, and the
            // next press hides them again.
            InputSystem.Press("Player", "Interact");
            Assert.Equal(new[] { "KnightBody2", "KnightHead2", "PriestBody2", "PriestHead2" }, GameWorld.OpponentLayersShown());
            EngineLoop.Run(2f);
            InputSystem.Press("Player", "Interact");
            Assert.Empty(GameWorld.OpponentLayersShown());
            // The mask bar is lower after each use: 27 after the first two seconds, 25 after the
            // second.
            Assert.Equal(27, Match.Bar("MaskHealth"));
            InputSystem.Press("Player", "Interact");
            EngineLoop.Run(2f);
            Assert.Equal(25, Match.Bar("MaskHealth"));
        }

        [Fact]
        public void TheMaskDrainsToBrokenAndHealsBackOnThePlatform()
        {
            var world = Match.Started();
            var broken = 0;
            var restored = 0;
            // The broken and restored events are counted to check that each fires once per change,
            // not on every frame.
            world.OnMaskBroken.OnEventRaised += () => broken++;
            world.OnMaskRestored.OnEventRaised += () => restored++;
            InputSystem.Press("Player", "Interact");
            // Thirty seconds of use empty the bar. The mask breaks and hides the opponents, and
            // another Interact cannot switch it on while it is broken.
            EngineLoop.Run(30f);
            Assert.Equal(0, Match.Bar("MaskHealth"));
            Assert.True(broken > 0);
            Assert.Empty(GameWorld.OpponentLayersShown());
            InputSystem.Press("Player", "Interact");
            Assert.Empty(GameWorld.OpponentLayersShown());
            // Player 2 on the platform does not start the host's healing sound; only the host's
            // own touch counts.
            GameWorld.Touch(GameWorld.PlayerOf(2).gameObject, world.HealingPlatform);
            Assert.False(GameWorld.IsPlaying("HealingMask"));

            GameWorld.Touch(Match.Host.gameObject, world.HealingPlatform);
            // Restored fires when the host steps on, and leaving and stepping back on does not
            // fire it again.
            Assert.Equal(1, restored);
            GameWorld.Leave(Match.Host.gameObject, world.HealingPlatform);
            GameWorld.Touch(Match.Host.gameObject, world.HealingPlatform);
            // Healing raises the bar from 0 to 11 in ten seconds, and the next 21 seconds end at
            // 30, the highest value the bar reaches.
            EngineLoop.Run(10f);
            Assert.Equal(11, Match.Bar("MaskHealth"));
            EngineLoop.Run(21f);
            Assert.Equal(30, Match.Bar("MaskHealth"));
            Assert.Equal(1, restored);

            GameWorld.Leave(Match.Host.gameObject, world.HealingPlatform);
            InputSystem.Press("Player", "Interact");
            // Starting from 30, 28 seconds of use leave 1 with the opponents still shown. Two more
            // seconds break the mask a second time, as the broken count of 2 confirms.
            EngineLoop.Run(28f);
            Assert.Equal(1, Match.Bar("MaskHealth"));
            Assert.NotEmpty(GameWorld.OpponentLayersShown());
            EngineLoop.Run(2f);
            Assert.Equal(2, broken);
            Assert.Empty(GameWorld.OpponentLayersShown());
        }

        [Fact]
        public void BringingTheEnemyFlagToTheOwnBaseWins()
        {
            var world = Match.Started();
            var player = Match.Host;
            // The team A host touching team B's flag picks it up and shows it on the player's
            // back.
            GameWorld.Touch(player.gameObject, world.FlagB);
            Assert.True(player.GetComponent<FlagCarry>().playerHasFlag);
            Assert.True(player.transform.Find("FlagOnMyBack").gameObject.activeSelf);
            // Reaching the own base while carrying the flag wins for team A, and the panel tells
            // the host they won.
            GameWorld.Touch(player.gameObject, world.BaseA);
            Assert.True(GameWorld.Hud.transform.Find("FinishGamePanel").gameObject.activeSelf);
            Assert.Equal(("Team A WON", "You won!"), (Match.Text("FinishGamePanel/WhoWinText"), Match.Text("FinishGamePanel/YouWinOrLoseText")));
        }

        [Fact]
        public void ACarriersDeathDropsTheFlagAlsoAfterARespawn()
        {
            // Here the host is a priest; four hammer hits kill it, and the flag it took reappears
            // at once.
            var world = Match.Started(PlayerRole.PRIEST);
            for (var life = 0; life < 2; life++)
            {
                GameWorld.Touch(Match.Host.gameObject, world.FlagB);
                Assert.False(world.FlagB.activeSelf);
                var hammer = GameWorld.PlayerOf(2).transform.Find("Hammer").gameObject;
                for (var hit = 0; hit < 4; hit++) GameWorld.Touch(hammer, Match.Host.gameObject);
                Assert.True(world.FlagB.activeSelf);
                // The 6.1 seconds let the respawn countdown finish before the next life takes the
                // flag again, showing that the new player object can carry and drop it too.
                EngineLoop.Run(6.1f);
            }
        }

        [Fact]
        public void ARemoteCarrierIsJudgedByItsTeamAndItsGamesFlagMessagesReachTheServer()
        {
            var world = Match.Started();
            // The first FlagBehaviour found is used as team A's flag, which client 3 on team B may
            // take.
            var flagA = Object.FindFirstObjectByType<Flag.FlagBehaviour>().gameObject;
            var carrier = GameWorld.PlayerOf(3).GetComponent<FlagCarry>();
            GameWorld.Touch(carrier.gameObject, flagA);
            Assert.True(carrier.playerHasFlag && !flagA.activeSelf);
            var hammer = GameWorld.PlayerOf(2).transform.Find("Hammer").gameObject;
            // Killing the host does not free the flag, because the host is not its carrier.
            for (var hit = 0; hit < 4; hit++) GameWorld.Touch(hammer, Match.Host.gameObject);
            Assert.True(carrier.playerHasFlag && !flagA.activeSelf);

            // The drop request, delivered as if sent by client 3, makes the server put flag A
            // back.
            NetworkManager.Singleton.DeliverRpc(carrier, "DropFlagServerRpc", 3, 3ul);
            Assert.True(flagA.activeSelf);
            // A win notice from client 1 at base A's TeamBase ends the game for team A on the
            // host's panel as well.
            NetworkManager.Singleton.DeliverRpc(world.BaseA.GetComponent<Game.TeamBase>(), "NotifyServerGameWinServerRpc", 1);
            Assert.Equal(("Team A WON", "You won!"), (Match.Text("FinishGamePanel/WhoWinText"), Match.Text("FinishGamePanel/YouWinOrLoseText")));
        }

        [Fact]
        public void TheOwnTeamsFlagIsNotTaken()
        {
            var world = Match.Started();
            var flagA = Object.FindFirstObjectByType<Flag.FlagBehaviour>().gameObject;
            // The host touching its own team's flag does not pick it up, so reaching base A
            // afterwards carries nothing and wins nothing.
            GameWorld.Touch(Match.Host.gameObject, flagA);
            GameWorld.Touch(Match.Host.gameObject, world.BaseA);
            Assert.False(Match.Host.GetComponent<FlagCarry>().playerHasFlag);
            Assert.False(GameWorld.Hud.transform.Find("FinishGamePanel").gameObject.activeSelf);
        }

        [Fact]
        public void TheAmbientSoundFadesIn()
        {
            var world = GameWorld.Create();
            // The Environment source plays from the start and fades in: about half volume after
            // 1.5 seconds and full volume after 3.5.
            var ambient = GameWorld.Find<AudioSource>(AudioManager.Instance, "Environment");
            Assert.True(ambient.isPlaying);
            EngineLoop.Run(1.5f);
            Assert.InRange(ambient.volume, 0.45f, 0.55f);
            EngineLoop.Run(2f);
            Assert.Equal(1f, ambient.volume);

            var kept = AudioManager.Instance;
            // Loading in Single mode destroys every root object not kept with DontDestroyOnLoad;
            // the scene itself is built on a deferred call, so a frame is run afterwards.
            UnityEngine.SceneManagement.SceneManager.LoadScene(Constants.ScenesConstants.MainMenuScene);
            EngineLoop.Frame(0.02f);
            // The menu audio object from the previous scene is destroyed, while the same
            // AudioManager instance survives the load.
            Assert.True(world.MenuAudio == null && AudioManager.Instance == kept);
        }

        [Fact]
        public void SpawnRequestsFollowTheirVisibility()
        {
            Match.Started();
            var spawner = NetworkObjectSpawner.Instance;
            var spawned = NetworkManager.Singleton.SpawnManager.SpawnedObjects;
            // Remembering the highest id so far lets the test pick out the four objects spawned
            // next.
            var before = spawned.Keys.Max();
            // The host makes three requests, with default, owner-only and host-only visibility,
            // all owned by client 0; the fourth comes from client 1 through the server RPC and is
            // owned by client 1.
            spawner.RequestSpawn("HUD", Vector3.zero, Quaternion.identity);
            spawner.RequestSpawn("HUD", Vector3.zero, Quaternion.identity, SpawnVisibility.OwnerOnly);
            spawner.RequestSpawn("HUD", Vector3.zero, Quaternion.identity, SpawnVisibility.HostOnly);
            NetworkManager.Singleton.DeliverRpc(spawner, "RequestSpawnServerRpc", 1, new Models.SpawnRequest
            {
                prefabName = "HUD", rotation = Quaternion.identity, visibility = SpawnVisibility.OwnerOnly, requesterId = 1
            });
            var objects = spawned.Where(p => p.Key > before).Select(p => p.Value).ToList();
            Assert.Equal(new ulong[] { 0, 0, 0, 1 }, objects.Select(o => o.OwnerClientId));
            // Only the default spawn is visible to client 2. The host keeps its own owner-only
            // object active but deactivates the one owned by client 1.
            Assert.True(objects[0].IsNetworkVisibleTo(2));
            Assert.False(objects[1].IsNetworkVisibleTo(2) || objects[2].IsNetworkVisibleTo(2) || objects[3].IsNetworkVisibleTo(2));
            Assert.True(objects[1].gameObject.activeSelf && !objects[3].gameObject.activeSelf);

            // A client that connects later follows the same rule and sees only the default spawn.
            NetworkManager.Singleton.ConnectClient(4);
            Assert.False(objects[1].IsNetworkVisibleTo(4) || objects[2].IsNetworkVisibleTo(4) || objects[3].IsNetworkVisibleTo(4));
            Assert.True(objects[0].IsNetworkVisibleTo(4));
        }
    }
}

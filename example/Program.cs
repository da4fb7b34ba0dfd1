using System;
using System.Linq;
using Enums;
using Managers;
using Network.Auth;
using Player;
using TMPro;
using UI;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Example
{
    /// <summary>
    /// The start: plays the engine's and the network's part around the game's scripts, and prints
    /// what each step did, read from the game's own objects. "join" joins a session as a client.
    /// </summary>
    public static class Program
    {
        private static GameWorld _world;

        public static void Main(string[] args)
        {
            _world = GameWorld.Create();
            if (args.FirstOrDefault() == "join") Join();
            else Host();
        }

        private static void Host()
        {
            Step("1. Main menu");
            Say($"sign-in before the services start: {GameWorld.SignIn()}, host started: {NetworkManager.Singleton.IsHost}");
            _world.Menu.StartHostAsync();
            Say($"Host pressed: lobby name field shown: {_world.LobbyNameText.gameObject.activeInHierarchy}, button: \"{_world.HostButtonText.text}\"");
            _world.Menu.StartHostAsync();
            EngineLoop.Run(0.1f);
            Say($"Create Lobby pressed with no name: host started: {NetworkManager.Singleton.IsHost}, scene: {SceneManager.GetActiveScene().name}");
            Random.InitState(0);
            _world.LobbyNameText.text = "Friday match";
            _world.Menu.StartHostAsync();
            EngineLoop.RunUntil(() => GameWorld.Hud != null && GameWorld.PlayerOf(0) != null);
            EngineLoop.Run(0.1f);
            var session = MultiplayerService.Instance.Sessions.Values.Single();
            Say($"Create Lobby pressed with \"Friday match\": signed in: {AuthenticationWrapper.AuthenticationState}, " +
                $"session \"{session.Name}\" for {session.MaxPlayers} with code {session.Code}");
            Say($"host started: {NetworkManager.Singleton.IsHost}, scene: {SceneManager.GetActiveScene().name}, lobby: {Lobby()}");
            Say($"host's player: {Describe(GameWorld.PlayerOf(0))}");
            Say($"HUD: {Hud("PlayerCounterText")}, {Hud("WaitingPlayersText")}, lobby code {Hud("LobbyIdText")}");

            Step("2. Three more players join");
            var joiners = new[] { (1ul, PlayerRole.PRIEST, GameTeam.A), (2ul, PlayerRole.KNIGHT, GameTeam.B), (3ul, PlayerRole.PRIEST, GameTeam.B) };
            foreach (var (clientId, role, team) in joiners)
            {
                GameWorld.RemotePlayerJoins(clientId, role, team);
                EngineLoop.Run(0.1f);
                Say($"client {clientId} joined: {Describe(GameWorld.PlayerOf(clientId))}; HUD {Hud("PlayerCounterText")}, countdown {Hud("PlayerCountdownText")}");
            }
            Say($"lobby: {Lobby()}");
            for (var second = 1; second <= 6; second++)
            {
                EngineLoop.Run(1f);
                Say($"after {second} s: countdown {Hud("PlayerCountdownText")}, movement enabled: {Movement().enabled}");
            }

            Step("3. The host's knight plays");
            var player = GameWorld.PlayerOf(0);
            var animator = player.GetComponent<Animator>();
            InputSystem.Press("Player", "Move", new Vector2(0f, 1f));
            EngineLoop.Run(1f);
            Say($"walk 1 s: at {player.transform.position}, Walk {animator.GetBool("Walk")}, walk sound {GameWorld.IsPlaying("Walk")}");
            InputSystem.Press("Player", "Sprint");
            EngineLoop.Run(1f);
            Say($"sprint 1 s: at {player.transform.position}, Run {animator.GetBool("Run")}, run sound {GameWorld.IsPlaying("Run")}, walk sound {GameWorld.IsPlaying("Walk")}");
            InputSystem.Release("Player", "Sprint");
            InputSystem.Release("Player", "Move");
            EngineLoop.Run(0.1f);
            Say($"keys released: Idle {animator.GetBool("Idle")}, Walk {animator.GetBool("Walk")}, Run {animator.GetBool("Run")}");
            InputSystem.Press("Player", "Look", new Vector2(90f, 0f));
            EngineLoop.Run(1f);
            InputSystem.Release("Player", "Look");
            Say($"look right 1 s: facing {player.transform.forward}");
            InputSystem.Press("Player", "Jump");
            Say($"jump: animation Jump {animator.GetCurrentAnimatorStateInfo(0).IsName("Jump")}");
            EngineLoop.Run(1f);
            InputSystem.Press("Player", "Attack");
            Say($"attack: animation HeavyAttack {animator.GetCurrentAnimatorStateInfo(0).IsName("HeavyAttack")}, attack sound {GameWorld.IsPlaying("Attack")}");
            EngineLoop.Run(1f);
            InputSystem.Press("Player", "LightAttack");
            Say($"light attack: animation LightAttack {animator.GetCurrentAnimatorStateInfo(0).IsName("LightAttack")}");
            EngineLoop.Run(1f);
            Say($"camera shows opponents: {Opponents()}");
            InputSystem.Press("Player", "Interact");
            Say($"mask on: animation PutMask {animator.GetCurrentAnimatorStateInfo(0).IsName("PutMask")}, camera shows opponents: {Opponents()}");
            EngineLoop.Run(5f);
            Say($"5 s later: mask bar {MaskBar()}");
            InputSystem.Press("Player", "Interact");
            Say($"mask off: camera shows opponents: {Opponents()}");
            GameWorld.Touch(player.gameObject, _world.HealingPlatform);
            EngineLoop.Run(10f);
            GameWorld.Leave(player.gameObject, _world.HealingPlatform);
            Say($"10 s on the healing platform: mask bar {MaskBar()}");
            InputSystem.Press("Player", "Interact");
            Say($"mask on again: camera shows opponents: {Opponents()}");
            EngineLoop.Run(5f);
            Say($"5 s later: mask bar {MaskBar()}, camera shows opponents: {Opponents()}");
            EngineLoop.Run(23f);
            Say($"28 s later: mask bar {MaskBar()}, camera shows opponents: {Opponents()}");
            EngineLoop.Run(2f);
            Say($"30 s later: mask bar {MaskBar()}, camera shows opponents: {Opponents()}");
            InputSystem.Press("Player", "Interact");
            Say($"mask key while broken: camera shows opponents: {Opponents()}");
            GameWorld.Touch(player.gameObject, _world.HealingPlatform);
            Say($"on the healing platform: healing sound {GameWorld.IsPlaying("HealingMask")}");
            EngineLoop.Run(10f);
            Say($"10 s on the healing platform: mask bar {MaskBar()}");
            EngineLoop.Run(22f);
            GameWorld.Leave(player.gameObject, _world.HealingPlatform);
            Say($"32 s on the platform: mask bar {MaskBar()}");

            Step("4. Client 2's knight hits the host's player");
            for (var death = 1; death <= 2; death++)
            {
                var hammer = GameWorld.PlayerOf(2).transform.Find("Hammer").gameObject;
                var target = GameWorld.PlayerOf(0);
                GameWorld.Touch(target.transform.Find("Hammer").gameObject, target.gameObject);
                Say($"own hammer touches it: health bar {HealthBar()}");
                for (var hit = 1; hit <= 4; hit++)
                {
                    GameWorld.Touch(hammer, target.gameObject);
                    Say($"hit {hit}: health bar {HealthBar()}, hit sound {GameWorld.IsPlaying("Hit")}");
                }
                EngineLoop.Run(0.1f);
                var respawned = GameWorld.PlayerOf(0);
                Say($"dead player gone: {target == null}; respawned: {Describe(respawned)}, health bar {HealthBar()}");
                Say($"movement enabled: {Movement().enabled}");
                Countdown();
                InputSystem.Press("Player", "Move", new Vector2(0f, 1f));
                EngineLoop.Run(1f);
                InputSystem.Release("Player", "Move");
                Say($"6 s later: movement enabled: {Movement().enabled}; walked 1 s to {respawned.transform.position}");
            }

            Step("5. The host's player brings team B's flag to base A");
            player = GameWorld.PlayerOf(0);
            GameWorld.Touch(player.gameObject, _world.FlagB);
            Say($"flag B touched: carrying: {player.GetComponent<FlagCarry>().playerHasFlag}, flag on its back: " +
                $"{player.transform.Find("FlagOnMyBack").gameObject.activeSelf}, flag B standing: {_world.FlagB.activeSelf}");
            GameWorld.Touch(player.gameObject, _world.BaseA);
            EngineLoop.Run(0.1f);
            Say($"base A reached: finish panel shown: {GameWorld.Hud.transform.Find("FinishGamePanel").gameObject.activeSelf}, " +
                $"{Hud("FinishGamePanel/WhoWinText")}, {Hud("FinishGamePanel/YouWinOrLoseText")}, time scale {Time.timeScale}");

            Step("6. Client 1 leaves");
            NetworkManager.Singleton.DisconnectClient(1);
            EngineLoop.Frame(0.02f);
            Say($"lobby: {Lobby()}; client 1's player gone: {GameWorld.PlayerOf(1) == null}");
            Object.FindFirstObjectByType<UIDebug>().ShowText();
            Say($"debug panel: {Object.FindFirstObjectByType<UIDebug>().transform.Find("DebugText").GetComponent<TMP_Text>().text}");
            var quit = false;
            Application.quitting += () => quit = true;
            GameWorld.Hud.QuitGame();
            Say($"Quit pressed: quitting: {quit}");
        }

        private static void Join()
        {
            Step("Join a session that holds three players");
            _world.JoinAsClient(3, (0, PlayerRole.KNIGHT, GameTeam.A), (1, PlayerRole.PRIEST, GameTeam.A), (2, PlayerRole.KNIGHT, GameTeam.B));
            Say($"signed in: {AuthenticationWrapper.AuthenticationState}");
            Say($"connected as client {NetworkManager.Singleton.LocalClientId}, scene: {SceneManager.GetActiveScene().name}, lobby: {Lobby()}");
            EngineLoop.Run(0.1f);
            Say($"own GameManager chose: {Lobby()}");
            Say($"own player: {Describe(GameWorld.PlayerOf(3))}");
            Countdown();
            InputSystem.Press("Player", "Move", new Vector2(0f, 1f));
            EngineLoop.Run(1f);
            Say($"match started: movement enabled: {Movement(3).enabled}; walked 1 s to {GameWorld.PlayerOf(3).transform.position}");
        }

        /// <summary>Prints the countdown and the waiting text each second for six seconds.</summary>
        private static void Countdown()
        {
            for (var second = 1; second <= 6; second++)
            {
                EngineLoop.Run(1f);
                Say($"after {second} s: countdown {Hud("PlayerCountdownText")}, waiting text {Hud("WaitingPlayersText")}");
            }
        }

        private static void Step(string title) => Console.WriteLine($"\n== {title}");

        private static void Say(string line) => Console.WriteLine("   " + line);

        private static string Lobby() =>
            string.Join("; ", GameWorld.GameManager.GetPlayersInLobby().Select(p => $"client {p.ClientId} {p.PlayerRole} {p.Team}"));

        private static string Describe(PlayerManager player) =>
            player == null ? "none" : $"{player.WhoAmI} ({player.PlayerRole}) of client {player.OwnerClientId} at {player.transform.position}";

        private static PlayerMovement Movement(ulong clientId = 0) => GameWorld.PlayerOf(clientId).GetComponent<PlayerMovement>();

        private static string Hud(string path)
        {
            var text = GameWorld.Find<TMP_Text>(GameWorld.Hud, path);
            return $"\"{text.text}\"{(text.enabled ? "" : " (hidden)")}";
        }

        private static float HealthBar() => GameWorld.Find<Slider>(GameWorld.Hud, "HealthPlayerSlider").value;

        private static float MaskBar() => GameWorld.Find<Slider>(GameWorld.Hud, "MaskHealth").value;

        private static string Opponents() => string.Join(", ", GameWorld.OpponentLayersShown().DefaultIfEmpty("none"));
    }
}

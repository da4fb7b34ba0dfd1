/*
 * Keeps the lobby roster of players and runs the match flow around it. Start subscribes to event
 * channels, picks a role and team for the local player from the synced roster, then asks the
 * spawner for that player's character. On a death it runs a countdown, has the server despawn the
 * old character and requests a new one with the same role and team. When all players have joined
 * or a team wins, the owner handles it locally and sends a ClientRpc to every other roster client,
 * so each machine reacts once. Team and role lookups read the same roster and throw when a client
 * is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Enums;
using Infrastructure;
using JetBrains.Annotations;
using Models;
using Player;
using ScriptableObjects.Events;
using Unity.Netcode;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.Events;
using UI;
using Random = UnityEngine.Random;

namespace Managers
{
    public partial class GameManager : NetworkBehaviour
    {
        [Header("Events")]
        [SerializeField] private PlayerInfoEventChannelSO OnPlayerSpawnedEvent;
        [SerializeField] private VoidEventChannelSO OnGameStart;
        [SerializeField] private VoidEventChannelSO OnPlayerRespawn;
        [SerializeField] private GameTeamEventChannelSO OnGameWin;
        [SerializeField] private GameObjectEventChannelSO OnPlayerDeath;

        /// <summary>
        /// Network-synced roster with one entry per joined player (player id, role, client id,
        /// team); role choice, team lookups and notify target lists all read it, and
        /// OnClientDisconnect removes entries.
        /// </summary>
        private readonly NetworkList<PlayerData> _playerRolesInLobby = new();

        /// <summary>
        /// Set by the HUD search in GameIsFinish; every use goes through ?. so a missing HUD is
        /// skipped.
        /// </summary>
        [CanBeNull] private HUD _hud;

        #region UnityMethods

        private void Start()
        {
            Debug.Log("Start GameManager");
            Cursor.lockState = CursorLockMode.Locked;

            OnPlayerSpawnedEvent.OnEventRaised += OnPlayerSpawned;

            NetworkObjectSpawner.Instance.OnObjectSpawned += ObjectSpawned;

            // Disconnects and game wins are handled only on the owner, so roster removal and the
            // win broadcast happen on one machine.
            if (IsOwner)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
                OnGameWin.OnEventRaised += GameWin;
            }
            
            OnPlayerDeath.OnEventRaised += PlayerDeath;

            // The owner with an empty roster always takes team A with a random role.
            // Random.Range(1, 100) returns 1 to 99, so 49 even values give KNIGHT and 50 odd
            // values give PRIEST. An owner whose roster already has entries matches neither branch
            // and spawns nothing here.
            if (IsOwner && _playerRolesInLobby.Count == 0)
            {
                var role = Random.Range(1, 100) % 2 == 0 ? PlayerRole.KNIGHT : PlayerRole.PRIEST;

                _playerRolesInLobby.Add(
                    new PlayerData()
                    {
                        PlayerId = AuthenticationService.Instance.PlayerId,
                        PlayerRole = role,
                        ClientId = NetworkManager.Singleton.LocalClientId,
                        Team = GameTeam.A
                    }
                );

                NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId, role,
                    GameTeam.A);
            }
            else if (!IsOwner)
            {
                // Other players fill team A until it holds two, then go to team B, using this
                // client's copy of the roster at Start. Example: the owner is a PRIEST in A, so A
                // has one player and no KNIGHT, and this client becomes team A's KNIGHT.
                if (CountPlayersInATeam(GameTeam.A) <= 1)
                {
                    if (CountPlayersRoleInTeam(PlayerRole.KNIGHT, GameTeam.A) == 1)
                    {
                        // The roster update and the spawn request carry the same role and team, so
                        // later lookups match the spawned character.
                        UpdatePlayerRoleInLobbyServerRpc(AuthenticationService.Instance.PlayerId, PlayerRole.PRIEST,
                            NetworkManager.Singleton.LocalClientId, GameTeam.A);
                        NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId,
                            PlayerRole.PRIEST, GameTeam.A);
                    }
                    else
                    {
                        UpdatePlayerRoleInLobbyServerRpc(AuthenticationService.Instance.PlayerId, PlayerRole.KNIGHT,
                            NetworkManager.Singleton.LocalClientId, GameTeam.A);
                        NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId,
                            PlayerRole.KNIGHT, GameTeam.A);
                    }
                }
                else
                {
                    // Team B gets the role its lone member lacks; with no lone KNIGHT or PRIEST
                    // there, for example when B is empty, the role is random with the same
                    // 49-in-99 KNIGHT odds.
                    if (CountPlayersRoleInTeam(PlayerRole.KNIGHT, GameTeam.B) == 1)
                    {
                        UpdatePlayerRoleInLobbyServerRpc(AuthenticationService.Instance.PlayerId, PlayerRole.PRIEST,
                            NetworkManager.Singleton.LocalClientId, GameTeam.B);
                        NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId,
                            PlayerRole.PRIEST, GameTeam.B);
                    }
                    else if (CountPlayersRoleInTeam(PlayerRole.PRIEST, GameTeam.B) == 1)
                    {
                        UpdatePlayerRoleInLobbyServerRpc(AuthenticationService.Instance.PlayerId, PlayerRole.KNIGHT,
                            NetworkManager.Singleton.LocalClientId, GameTeam.B);
                        NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId,
                            PlayerRole.KNIGHT, GameTeam.B);
                    }
                    else
                    {
                        var role = Random.Range(1, 100) % 2 == 0 ? PlayerRole.KNIGHT : PlayerRole.PRIEST;
                        UpdatePlayerRoleInLobbyServerRpc(AuthenticationService.Instance.PlayerId, role,
                            NetworkManager.Singleton.LocalClientId, GameTeam.B);
                        NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId, role,
                            GameTeam.B);
                    }
                }
            }
        }

        /// <summary>
        /// Role and team are looked up for the local client id, not for the dead object's owner,
        /// and the lookups throw if this client has no roster entry.
        /// </summary>
        private void PlayerDeath(GameObject player)
        {
            Debug.Log("DEATH client id: " + NetworkManager.Singleton.LocalClientId);
            // The countdown coroutine runs on its own; the despawn and respawn requests below go
            // out in this same call, not after the four seconds.
            StartCoroutine(WaitForRespawn());
            var role = GetRoleByClientId(NetworkManager.Singleton.LocalClientId);
            Debug.Log("DEATH role: " + role);
            var team = GetTeamByClientId(NetworkManager.Singleton.LocalClientId);
            Debug.Log("DEATH team: " + team);
            Debug.Log("IDs: " + player.GetComponent<NetworkObject>().OwnerClientId + " - " +
                      NetworkManager.Singleton.LocalClientId);

            // The new character keeps the role and team read from the roster above.
            PlayerDestroyServerRpc(player.GetComponent<NetworkObject>().NetworkObjectId);
            NetworkObjectSpawner.Instance.RequestSpawnPlayer(NetworkManager.Singleton.LocalClientId, role, team);
        }

        [Rpc(SendTo.Server)]
        void PlayerDestroyServerRpc(ulong networkObjectId, RpcParams rpcParams = default)
        {
            // Runs on the server. An unknown id, or an object owned by a client other than the
            // sender, is ignored, so a sender can only despawn its own objects.
            if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId,
                    out NetworkObject networkObject)
                && networkObject.OwnerClientId == rpcParams.Receive.SenderClientId)
            {
                networkObject.Despawn();
            }
        }

        /// <summary>
        /// Four one-second steps, four seconds in all. When no HUD has been found yet, only the
        /// timing takes effect.
        /// </summary>
        private IEnumerator WaitForRespawn()
        {
            _hud?.SetPlayerCountdownText("Wait for respawn");
            yield return new WaitForSeconds(1f);
            _hud?.SetPlayerCountdownText("3");
            yield return new WaitForSeconds(1f);
            _hud?.SetPlayerCountdownText("2");
            yield return new WaitForSeconds(1f);
            _hud?.SetPlayerCountdownText("1");
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Linear scan of the roster that returns 0 on an empty roster; these counts feed the team
        /// and role choice in Start.
        /// </summary>
        private int CountPlayersRoleInTeam(PlayerRole role, GameTeam team)
        {
            var count = 0;
            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (_playerRolesInLobby[i].PlayerRole == role && _playerRolesInLobby[i].Team == team)
                {
                    count++;
                }
            }

            return count;
        }

        private int CountPlayersInATeam(GameTeam team)
        {
            var count = 0;
            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (_playerRolesInLobby[i].Team == team)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// If several entries share the client id, the last one wins. No match throws instead of
        /// returning a default team, and the visibility code's callers reach this too.
        /// </summary>
        public GameTeam GetTeamByClientId(ulong clientId)
        {
            GameTeam? team = null;
            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (_playerRolesInLobby[i].ClientId == clientId)
                {
                    team = _playerRolesInLobby[i].Team;
                }
            }

            if (team == null)
            {
                throw new Exception("team not found");
            }

            return (GameTeam)team;
        }

        /// <summary>
        /// Same scan as GetTeamByClientId with the last match winning; a missing client throws, and
        /// the message text also reads "team not found".
        /// </summary>
        public PlayerRole GetRoleByClientId(ulong clientId)
        {
            PlayerRole? role = null;
            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (_playerRolesInLobby[i].ClientId == clientId)
                {
                    role = _playerRolesInLobby[i].PlayerRole;
                }
            }

            if (role == null)
            {
                throw new Exception("team not found");
            }

            return (PlayerRole)role;
        }
        #endregion

        /// <summary>
        /// Plain field, not network-synced, so each instance keeps its own value; once true, spawn
        /// events are treated as respawns.
        /// </summary>
        private bool gameStarted;

        private void AllPlayerJoined()
        {
            gameStarted = true;
            // Every client but the owner, which raises the event itself below.
            var otherClientIds = new List<ulong>();

            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (OwnerClientId != _playerRolesInLobby[i].ClientId)
                {
                    otherClientIds.Add(_playerRolesInLobby[i].ClientId);
                }

                Debug.Log("ALL PLAYER JOINED: " + _playerRolesInLobby[i].ClientId);
            }

            var clientRpcParams = new ClientRpcParams()
            {
                Send = new ClientRpcSendParams()
                {
                    TargetClientIds = otherClientIds
                }
            };
            OnGameStart.RaiseEvent();
            NotifyGameIsStartingClientRpc(clientRpcParams);
        }

        /// <summary>
        /// Runs on each targeted client and raises the same start channel the owner raised locally.
        /// </summary>
        [ClientRpc]
        private void NotifyGameIsStartingClientRpc(ClientRpcParams clientRpcParams = default)
        {
            OnGameStart.RaiseEvent();
        }

        /// <summary>
        /// Subscribed only on the owner through OnGameWin. It uses the same roster-minus-owner
        /// targeting as AllPlayerJoined, showing the result locally first and then sending it to
        /// the others.
        /// </summary>
        private void GameWin(GameTeam team)
        {
            var otherClientIds = new List<ulong>();

            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (OwnerClientId != _playerRolesInLobby[i].ClientId)
                {
                    otherClientIds.Add(_playerRolesInLobby[i].ClientId);
                }

                Debug.Log("CLIENT TO NOTIFY GAME IS FINISH: " + _playerRolesInLobby[i].ClientId);
            }

            var clientRpcParams = new ClientRpcParams()
            {
                Send = new ClientRpcSendParams()
                {
                    TargetClientIds = otherClientIds
                }
            };
            GameIsFinish(team);
            NotifyGameIsFinishClientRpc(team, clientRpcParams);
        }

        private void GameIsFinish(GameTeam team)
        {
            // The HUD found here is kept in _hud, so later respawn countdowns can use it. Example:
            // winner B and local team A give iWin false. The team lookup throws for a client
            // missing from the roster before any panel is shown.
            _hud = FindFirstObjectByType<HUD>();
            GameTeam myTeam = GetTeamByClientId(NetworkManager.Singleton.LocalClientId);
            bool iWin = myTeam == team;
            _hud?.ShowFinishGamePanel();
            _hud?.SetWhoWin(team, iWin);
        }

        /// <summary>
        /// Returns the synced list object itself, so callers see later changes and edits act on the
        /// shared roster.
        /// </summary>
        public NetworkList<PlayerData> GetPlayersInLobby()
        {
            return _playerRolesInLobby;
        }

        private void Update()
        {
        }
        
        #region EventRaisedMethodsAction
        /// <summary>
        /// Method that call when a player is spawned
        /// </summary>
        /// <param name="args"></param>
        private void OnPlayerSpawned(PlayerInfoArgs args)
        {
            // Before the start, each spawn asks the server whether the game can begin; afterwards
            // the same channel signals a respawn.
            if (!gameStarted)
            {
                CheckIfCanStartTheGameServerRpc(args);
            }
            else
            {
                OnPlayerRespawn.RaiseEvent();
            }
        }

        private void ObjectSpawned(ulong networkObjectOwnerClientId, ulong networkObjectId)
        {
            Debug.Log($"Received event after object spawned: {networkObjectId} with Owner ID: {networkObjectOwnerClientId} - Current OwnerClientId: {OwnerClientId}");

            Debug.Log(
                $"Spawned object OwnerClientId: {networkObjectOwnerClientId} - Current OwnerClientId: {OwnerClientId}");

            NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out var networkObject);
        }

        /// <summary>
        /// Registered only on the owner. It drops the last lobby entry whose client id matches the
        /// disconnected client, and none when no entry does.
        /// </summary>
        private void OnClientDisconnect(ulong clientId)
        {
            var index = -1;
            for (int i = 0; i < _playerRolesInLobby.Count; i++)
            {
                if (_playerRolesInLobby[i].ClientId == clientId)
                {
                    index = i;
                }
            }

            if (index >= 0)
            {
                // RemoveAt acts on the synced list, so the removal reaches every client's roster.
                _playerRolesInLobby.RemoveAt(index);
            }
        }
        #endregion
    }
}

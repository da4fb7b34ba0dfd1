using Enums;
using Models;
using Unity.Netcode;
using UnityEngine;

namespace Managers
{
    public partial class GameManager
    {
        private const int PlayersToStart = 4;

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        private void UpdatePlayerRoleInLobbyServerRpc(string playerId, PlayerRole role, ulong clientId, GameTeam team)
        {
            Debug.Log($"Lobby entry for client {clientId}: {role} - {team}");
            _playerRolesInLobby.Add(new PlayerData()
            {
                PlayerId = playerId,
                PlayerRole = role,
                ClientId = clientId,
                Team = team
            });
        }

        /// <summary>
        /// Sent by each player once spawned; the match starts when the lobby holds four players.
        /// </summary>
        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        private void CheckIfCanStartTheGameServerRpc(PlayerInfoArgs args)
        {
            Debug.Log($"Player {args.PlayerId} spawned for client {args.OwnerClientId}: {_playerRolesInLobby.Count}/{PlayersToStart}");
            if (_playerRolesInLobby.Count >= PlayersToStart)
            {
                AllPlayerJoined();
            }
        }

        [ClientRpc]
        private void NotifyGameIsFinishClientRpc(GameTeam team, ClientRpcParams clientRpcParams = default)
        {
            GameIsFinish(team);
        }
    }
}

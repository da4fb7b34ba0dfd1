/*
 * Lets a player score by bringing the flag to its own team's base. OnTriggerEnter needs three
 * things: the Player tag, a FlagCarry with playerHasFlag set, and a team equal to baseTeam, looked
 * up by the collider's owner client id. A player without FlagCarry counts as not carrying. The win
 * is then raised for baseTeam on the server, through an RPC that any client may call.
 */
using Constants;
using Enums;
using Managers;
using Player;
using ScriptableObjects.Events;
using Unity.Netcode;
using UnityEngine;

namespace Game
{
    public class TeamBase : NetworkBehaviour
    {
        [SerializeField] GameTeamEventChannelSO OnGameWin;
        [SerializeField] GameTeam baseTeam;

        private GameManager _gameManager;

        private void Awake()
        {
            _gameManager = FindFirstObjectByType<GameManager>();
        }

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log("trigger base team: " + other.tag);
            if (other.tag != TagsConstants.PlayerTag) return;
            var flagCarry = other.GetComponent<FlagCarry>();
            var isPlayerHasFlag = flagCarry != null && flagCarry.playerHasFlag;
            
            if (_gameManager.GetTeamByClientId(other.GetComponent<NetworkObject>().OwnerClientId) == baseTeam
                && isPlayerHasFlag)
            {
                NotifyServerGameWinServerRpc();
            }
        }

        [Rpc(target: SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        void NotifyServerGameWinServerRpc()
        {
            OnGameWin.RaiseEvent(baseTeam);
        }
    }
}

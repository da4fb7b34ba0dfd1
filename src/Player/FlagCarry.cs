/*
 * Tracks whether this player carries an enemy flag and keeps the flag model on the player's back
 * in step with it. A trigger contact with a "Flag"-tagged object raises the flag when that flag's
 * team differs from the owner's team. A player-death event for this same object hides the flag and
 * calls a server RPC. That RPC looks up a team by client id and raises the flag-drop channel. The
 * death subscription is added in Start and removed when the network object despawns.
 */
using System;
using Enums;
using ScriptableObjects.Events;
using Unity.Netcode;
using UnityEngine;
using Flag;
using Managers;

namespace Player
{
    public class FlagCarry : NetworkBehaviour
    {
        public bool playerHasFlag = false;

        [SerializeField] private GameObjectEventChannelSO OnPlayerDeath;
        [SerializeField] private GameTeamEventChannelSO OnFlagDrop;
        [SerializeField] private GameObject flagOnMyBack;

        private GameManager _gameManager;

        private void Awake()
        {
            _gameManager = FindFirstObjectByType<GameManager>();
        }

        private void Start()
        {
            playerHasFlag = false;
            // Pairs with the removal in OnNetworkDespawn, so a despawned player stops receiving
            // death events from the shared channel asset.
            OnPlayerDeath.OnEventRaised += PlayerDeath;
        }

        public override void OnNetworkDespawn()
        {
            OnPlayerDeath.OnEventRaised -= PlayerDeath;
            base.OnNetworkDespawn();
        }

        private void PlayerDeath(GameObject obj)
        {
            // Every player listens to one shared death channel, so the object check keeps other
            // players' deaths from dropping this player's flag.
            if (playerHasFlag && obj == gameObject)
            {
                playerHasFlag = false;
                flagOnMyBack.SetActive(false);
                // The id sent is the local client's, not OwnerClientId, so the server resolves the
                // team of whichever client ran this handler.
                DropFlagServerRpc(NetworkManager.Singleton.LocalClientId);
            }
        }

        [Rpc(SendTo.Server)]
        private void DropFlagServerRpc(ulong clientId)
        {
            var team = _gameManager.GetTeamByClientId(clientId);
            OnFlagDrop.RaiseEvent(team);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag.Equals("Flag"))
            {
                var team = _gameManager.GetTeamByClientId(OwnerClientId);
                var flagTeam = other.GetComponent<FlagBehaviour>()?.FlagTeam;
                // A flag of the player's own team is ignored, so only an opposing flag can be
                // picked up.
                if (team != flagTeam)
                {
                    flagOnMyBack.SetActive(true);
                    playerHasFlag = true;
                }
            }
        }
    }
}

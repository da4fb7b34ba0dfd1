/*
 * Hides the flag when a priest from the other team touches it, and shows it again on a matching
 * drop event. OnTriggerEnter looks up the touching player's team in GameManager by its owner
 * client id and deactivates this object locally when that team differs from flagTeam and the
 * player's role is PRIEST. A player without PlayerManager gives null, which never equals PRIEST.
 * Only the owning instance subscribes to the drop channel. Because that subscription lives on the
 * channel, a deactivated flag still receives FlagDropped and reactivates when the raised team
 * differs from flagTeam.
 */
using Constants;
using Enums;
using Managers;
using Player;
using ScriptableObjects.Events;
using Unity.Netcode;
using UnityEngine;

namespace Flag
{
    public class FlagBehaviour : NetworkBehaviour
    {
        [SerializeField] private GameTeam flagTeam;
        [SerializeField] private GameTeamEventChannelSO OnFlagDrop;
        
        public GameTeam FlagTeam => flagTeam;

        private GameManager _gameManager;
        
        private void Awake()
        {
            _gameManager = FindFirstObjectByType<GameManager>();
        }

        private void Start()
        {
            if (!IsOwner) return;
            
            OnFlagDrop.OnEventRaised += FlagDropped;
        }

        public override void OnNetworkDespawn()
        {
            OnFlagDrop.OnEventRaised -= FlagDropped;
            base.OnNetworkDespawn();
        }

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log("trigger flag: " + other.tag);
            if (other.tag != TagsConstants.PlayerTag) return;
            
            if (_gameManager.GetTeamByClientId(other.GetComponent<NetworkObject>().OwnerClientId) != flagTeam)
            {
                if (other.GetComponent<PlayerManager>()?.PlayerRole == PlayerRole.PRIEST)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        private void FlagDropped(GameTeam team)
        {
            if (flagTeam != team)
            {
                gameObject.SetActive(true);
            }
        }
    }
}

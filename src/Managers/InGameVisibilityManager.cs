/*
 * Controls which player models this client's camera draws by turning layers on and off in that
 * camera's culling mask. Each player character has its own body and head layers, chosen by the
 * string in PlayerManager.WhoAmI. At start the owning player hides its own head. HideEveryone
 * hides other players and can spare teammates. Putting a mask on shows opponents, and taking it
 * off or breaking it hides them again. Teams come from GameManager's roster, whose lookups throw
 * for players not in it.
 */
using System.Collections.Generic;
using System.Linq;
using Constants;
using Enums;
using Player;
using ScriptableObjects.Events;
using Unity.Netcode;
using UnityEngine;

namespace Managers
{
    /// <summary>
    /// Sits on a player object next to its NetworkObject and PlayerManager; every copy in the scene
    /// subscribes to the mask events and edits the camera it found in Awake.
    /// </summary>
    public class InGameVisibilityManager : MonoBehaviour
    {
        private GameManager _gameManager;
        
        [SerializeField] private VoidEventChannelSO OnPutMaskOn;
        [SerializeField] private VoidEventChannelSO OnPutMaskOff;
        [SerializeField] private VoidEventChannelSO OnMaskBroken;
        
        [HideInInspector] private GameTeam GameTeam;
        private Camera _mainCamera;

        /// <summary>
        /// Maps each WhoAmI value to its body layer, while head layer names are written out in the
        /// switches. Lookups happen only inside the matching case, so no missing key can occur.
        /// </summary>
        private Dictionary<string, string> bodyLayers = new()
        {
            { "KnightPlayer1", "KnightBody1" },
            { "KnightPlayer2", "KnightBody2" },
            { "PriestPlayer1", "PriestBody1" },
            { "PriestPlayer2", "PriestBody2" }
        };

        void Awake()
        {
            // Both references are found once and used by every later call; ShowLayer and HideLayer
            // change the culling mask of whichever Camera this search returns.
            _gameManager = FindFirstObjectByType<GameManager>();

            // Ensure the main camera reference is set
            _mainCamera = FindFirstObjectByType<Camera>();
        }

        void Start()
        {
            // Subscriptions happen on every copy, before the owner check, so one mask event runs
            // the handler once per player object present.
            OnPutMaskOn.OnEventRaised += MaskIsPutOn;
            OnPutMaskOff.OnEventRaised += MaskIsPutOff;
            OnMaskBroken.OnEventRaised += MaskIsPutOff;
         
            // Hides this player's own head layer so it does not block the view from its own
            // camera; the other players' copies leave the camera as it is.
            if (!GetComponent<NetworkObject>().IsOwner) return;
            // A WhoAmI value outside the four cases hides nothing.
            string value = gameObject.GetComponent<PlayerManager>().WhoAmI;
            switch (value)
            {
                case "KnightPlayer1":
                    HideLayer("KnightHead1");
                    break;
                case "KnightPlayer2":
                    HideLayer("KnightHead2");
                    break;
                case "PriestPlayer1":
                    HideLayer("PriestHead1");
                    break;
                case "PriestPlayer2":
                    HideLayer("PriestHead2");
                    break;
            }

        }

        /// <summary>
        /// With exceptMyTeam false the team check short-circuits and GetTeamByClientId is never
        /// called; with it true, teammates other than the local player are skipped. The local
        /// player's own object is never hidden here, because the owner check below excludes it.
        /// </summary>
        public void HideEveryone(bool exceptMyTeam = false)
        {
            
            GameObject[] players = GameObject.FindGameObjectsWithTag(TagsConstants.PlayerTag);
            Debug.Log(string.Format("Hide players count: {0}", players.Length));

            foreach (var item in players)
            {
                if (exceptMyTeam
                    && item.GetComponent<NetworkObject>().OwnerClientId !=
                    NetworkManager.Singleton.LocalClientId
                    && _gameManager.GetTeamByClientId(item.GetComponent<NetworkObject>().OwnerClientId) ==
                    _gameManager.GetTeamByClientId(NetworkManager.Singleton.LocalClientId))
                {
                    Debug.Log("EXCEPT");
                    continue;
                }

                if (item.GetComponent<NetworkObject>().OwnerClientId != NetworkManager.Singleton.LocalClientId)
                {
                    switch (item.GetComponent<PlayerManager>().WhoAmI)
                    {
                        case "KnightPlayer1":
                            HideLayer(bodyLayers["KnightPlayer1"]);
                            HideLayer("KnightHead1");
                            break;
                        case "KnightPlayer2":
                            HideLayer(bodyLayers["KnightPlayer2"]);
                            HideLayer("KnightHead2");
                            break;
                        case "PriestPlayer1":
                            HideLayer(bodyLayers["PriestPlayer1"]);
                            HideLayer("PriestHead1");
                            break;
                        case "PriestPlayer2":
                            HideLayer(bodyLayers["PriestPlayer2"]);
                            HideLayer("PriestHead2");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opponents are players whose roster team differs from the local one, so the local player
        /// and teammates stay as they are.
        /// </summary>
        private void MaskIsPutOn()
        {
            Debug.Log("Show players FOR MASK ON");
            GameObject[] players = GameObject.FindGameObjectsWithTag(TagsConstants.PlayerTag);
            
            Debug.Log(string.Format("Show players count FOR MASK ON with tag player: {0}", players.Count()));

            // Where is lazy: the Count() in the log and the foreach each run the filter, so the
            // team lookups repeat in each pass, and a player missing from the roster throws there.
            var newListOpponents = players.Where(item => _gameManager.GetTeamByClientId(item.GetComponent<NetworkObject>().OwnerClientId) !=
                                                         _gameManager.GetTeamByClientId(NetworkManager.Singleton.LocalClientId));

            Debug.Log(string.Format("Show players count FOR MASK ON opponents: {0}", newListOpponents.Count()));

            foreach (var item in newListOpponents)
            {
                    switch (item.GetComponent<PlayerManager>().WhoAmI)
                    {
                        case "KnightPlayer1":
                            ShowLayer(bodyLayers["KnightPlayer1"]);
                            ShowLayer("KnightHead1");
                            break;
                        case "KnightPlayer2":
                            ShowLayer(bodyLayers["KnightPlayer2"]);
                            ShowLayer("KnightHead2");
                            break;
                        case "PriestPlayer1":
                            ShowLayer(bodyLayers["PriestPlayer1"]);
                            ShowLayer("PriestHead1");
                            break;
                        case "PriestPlayer2":
                            ShowLayer(bodyLayers["PriestPlayer2"]);
                            ShowLayer("PriestHead2");
                            break;
                    }
            }
        }

        /// <summary>
        /// Mirror of MaskIsPutOn using HideLayer; it also handles OnMaskBroken, so a broken mask
        /// hides opponents just as removing it does.
        /// </summary>
        private void MaskIsPutOff()
        {
            Debug.Log("Hide players FOR MASK OFF");
            
            GameObject[] players = GameObject.FindGameObjectsWithTag(TagsConstants.PlayerTag);
            
            Debug.Log(string.Format("Hide players count FOR MASK OFF with tag player: {0}", players.Count()));

            var newListOpponents = players.Where(item => _gameManager.GetTeamByClientId(item.GetComponent<NetworkObject>().OwnerClientId) !=
                                                         _gameManager.GetTeamByClientId(NetworkManager.Singleton.LocalClientId));

            Debug.Log(string.Format("Hide players count FOR MASK OFF opponents: {0}", newListOpponents.Count()));

            foreach (var item in newListOpponents)
            {
                    switch (item.GetComponent<PlayerManager>().WhoAmI)
                    {
                        case "KnightPlayer1":
                            HideLayer(bodyLayers["KnightPlayer1"]);
                            HideLayer("KnightHead1");
                            break;
                        case "KnightPlayer2":
                            HideLayer(bodyLayers["KnightPlayer2"]);
                            HideLayer("KnightHead2");
                            break;
                        case "PriestPlayer1":
                            HideLayer(bodyLayers["PriestPlayer1"]);
                            HideLayer("PriestHead1");
                            break;
                        case "PriestPlayer2":
                            HideLayer(bodyLayers["PriestPlayer2"]);
                            HideLayer("PriestHead2");
                            break;
                    }
            }
        }

        public void ShowLayer(string layerName)
        {
            // Example: layer 9 gives 1 << 9 = 512, and the OR sets only that bit and leaves other
            // layers alone; showing a layer already shown changes nothing.
            int layer = LayerMask.NameToLayer(layerName);
            _mainCamera.cullingMask |= (1 << layer); // Bitwise OR to include the layer mask
            
        }

        // Method to hide a specific layer
        public void HideLayer(string layerName)
        {
            // Example: layer 9 gives ~512, a mask with every bit set except bit 9, so the AND
            // clears only that bit; hiding twice changes nothing more.
            int layer = LayerMask.NameToLayer(layerName);
            _mainCamera.cullingMask &= ~(1 << layer); // Bitwise AND with the inverse of the layer mask
        }
    }
}

/*
 * Sets up and drives the locally owned player on a networked client. When the owner's copy spawns,
 * it finds or spawns the HUD, subscribes to the game-start, respawn, death and object-spawned
 * events, and announces itself with its authentication id and netcode client id. Start then turns
 * on the camera and fills the health bars. Update shows the lobby count until a game-start event
 * sets _isPlaying. That event hides everyone, hands the role to movement and runs a countdown that
 * finally enables movement. Death events play the death animation.
 */
using System;
using System.Collections;
using System.Linq;
using Constants;
using Enums;
using Infrastructure;
using Managers;
using Models;
using ScriptableObjects;
using ScriptableObjects.Events;
using UI;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace Player
{
    public class PlayerManager : NetworkBehaviour
    {
        [Header ("Events")] 
        [SerializeField] private PlayerInfoEventChannelSO OnPlayerSpawned;
        [SerializeField] private VoidEventChannelSO OnGameStart;
        [SerializeField] private GameObjectEventChannelSO OnPlayerDeath;
        [SerializeField] private VoidEventChannelSO OnPlayerRespawn;
        
        [Space]
        [Header("Camera")]
        [SerializeField] private GameObject _playerCamera;

        [Space]
        [Header("Materials for debug")] 
        [SerializeField] private Material[] materials;

        [Tooltip("The Player")] 
        [SerializeField] GameObject playerBody;

        public PlayerRole PlayerRole => playerRole;
        [SerializeField] private PlayerRole playerRole;
        [SerializeField] private PlayerHealth playerHealth;
        [SerializeField] private InGameVisibilityManager inGameVisibilityManager;
        [SerializeField] private PlayerAnimation playerAnimation;
        private MaskHealth _maskHealth;
        private PlayerMovement _playerMovement;
        private HUD _hud;
        [SerializeField] private int maxHealth;
        private GameManager _gameManager;
        private bool _isPlaying;
        public string WhoAmI;
        
        

        public override void OnNetworkSpawn()
        {
            // Non-owner copies return before any setup, so their HUD, movement and GameManager
            // references stay null; Start, Update and the event handlers rely on this owner-only
            // gate.
            if (!IsOwner) return;
            base.OnNetworkSpawn();
            
            _playerMovement = GetComponent<PlayerMovement>();
            _hud = FindFirstObjectByType<HUD>();
            // If the scene has no HUD, one is spawned locally from the prefab name constant, so
            // each owner ends up with a HUD instance.
            if(_hud == null) _hud = NetworkObjectSpawner.Instance.RequestSpawnLocal(PrefabsNamesConstants.HUD).GetComponent<HUD>();
            OnPlayerRespawn.OnEventRaised += GameStartingAfterRespawn;
            NetworkObjectSpawner.Instance.OnObjectSpawned += GetSpawnedObjects;
            OnGameStart.OnEventRaised += GameStarting;
            OnPlayerDeath.OnEventRaised += PlayerDeath;
            Debug.Log($"OWNER: {GetComponent<NetworkObject>().OwnerClientId} - LOCAL: {NetworkManager.Singleton.LocalClientId}");
            
            // Pairs the Unity Authentication player id with the netcode owner client id, so
            // listeners can match the service identity to the network connection.
            OnPlayerSpawned.RaiseEvent(new PlayerInfoArgs()
                {PlayerId = AuthenticationService.Instance.PlayerId, OwnerClientId = GetComponent<NetworkObject>().OwnerClientId});

            _gameManager = FindFirstObjectByType<GameManager>();

        }

        public override void OnNetworkDespawn()
        {
            // Removing a handler that was never added is a no-op for C# events, so non-owner
            // copies can run these removals as well.
            OnPlayerRespawn.OnEventRaised -= GameStartingAfterRespawn;
            NetworkObjectSpawner.Instance.OnObjectSpawned -= GetSpawnedObjects;
            OnGameStart.OnEventRaised -= GameStarting;
            OnPlayerDeath.OnEventRaised -= PlayerDeath;
            base.OnNetworkDespawn();
        }

        
        /// <summary>
        /// Runs on both owned and non-owned copies; only the owner sets up the HUD, camera and
        /// health. Being async void, any exception here goes unobserved by callers.
        /// </summary>
        async void Start()
        {
            if (!IsOwner)
            {
                return;
            }

             Debug.Log("Starting Player Manager: Client Id: " + NetworkManager.Singleton.LocalClientId);
            _playerCamera.SetActive(true);
            
            // Max and current health both start at maxHealth, so the bar begins full.
            playerHealth.SetMaxPlayerHealth(maxHealth);
            _hud?.SetMaxHealthBar(maxHealth);
            _hud?.SetHealthBar(maxHealth);

            // Only the Knight role gets a mask health component and a mask bar, which starts at
            // 30.
            if (playerRole == PlayerRole.KNIGHT)
            {
                _maskHealth = GetComponent<MaskHealth>();
                _hud?.SetHealthMaskBar(30);
                _hud?.ShowMaskHealthAndTitle();
            }

            // If a game-start event arrived before Start, _isPlaying is already true and the
            // waiting text is not shown.
            if (!_isPlaying) _hud?.ShowWaitingPlayersText();
            // Shows the code of the first joined session, or null if there is none.
            _hud?.SetLobbyIdText(MultiplayerService.Instance.Sessions.Values.FirstOrDefault()?.Code);
        }

        /// <summary>
        /// Waits 8 seconds, plays the death animation, then after 2 more seconds raises the death
        /// event for this GameObject.
        /// </summary>
        IEnumerator TestDeath()
        {
            yield return new WaitForSeconds(8);
            
            playerAnimation.Die();
            
            yield return new WaitForSeconds(2);
            
            OnPlayerDeath.RaiseEvent(gameObject);
        }

        void Update()
        {
            if (!IsOwner) { return; }

            if (!_isPlaying)
            {
                // Runs every frame until the game starts; with 3 players in the lobby the text
                // reads "3/4".
                _hud?.SetPlayerCounterText(_gameManager.GetPlayersInLobby().Count + "/4");
            }
        }
        
        #region Game State
        /// <summary>
        /// Counts 5, 4, 3, 2, 1, then "Play", one second apart, so movement is enabled about 6
        /// seconds after the game starts.
        /// </summary>
        private IEnumerator InitializePlayerMovement()
        {
            _hud?.ShowPlayerCountdownText();
            _hud?.SetPlayerCountdownText("5");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("4");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("3");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("2");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("1");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("Play");
            yield return new WaitForSeconds(1);
            _hud?.HidePlayerCountdownText();
            
            _playerMovement.enabled = true;
        }
        
       
        #endregion

        #region Events
        /// <summary>
        /// Handles the spawner's object-spawned event and looks the object up by id in netcode's
        /// spawned-object table.
        /// </summary>
        private void GetSpawnedObjects(ulong networkObjectOwnerClientId, ulong networkObjectId)
        {
            if (!IsOwner)
            {
                return;
            }
            Debug.Log($"Get Spawned Object NetworkObjectOwnerClientId: {networkObjectOwnerClientId} - NetworkObjectId: {networkObjectId}");
      
            NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out var networkObject);
        }

        /// <summary>
        /// A respawn runs the whole game-start path again, including the countdown before movement
        /// comes back.
        /// </summary>
        private void GameStartingAfterRespawn()
        {
            GameStarting();
        }

        private void GameStarting()
        {
            Debug.Log("Starting GAME for Client Id: " + NetworkManager.Singleton.LocalClientId);
            _hud?.HideWaitingPlayersText();
            _hud?.HidePlayerCounterText();
            // Setting this stops Update from refreshing the lobby counter.
            _isPlaying = true;
            
            Debug.Log("Starting GAME for Client Id: " + NetworkManager.Singleton.LocalClientId + " and role: " + playerRole.ToString());
            // The role is passed to movement before the countdown coroutine enables it.
            _playerMovement.SetPlayerRole(playerRole);

            if (playerRole == PlayerRole.KNIGHT)
            {
                Debug.Log($"Hiding - Role: {playerRole}");
                inGameVisibilityManager.HideEveryone(true);
            }
            else
            {
                Debug.Log($"Hiding - Role: {playerRole}");
                inGameVisibilityManager.HideEveryone(true);
            }

            // The coroutine runs on this behaviour, so deactivating the GameObject stops it
            // midway.
            StartCoroutine(InitializePlayerMovement());
        }
        
        /// <summary>
        /// The GameObject argument is not compared with this player, so each subscribed owner copy
        /// plays its own death animation when the channel fires.
        /// </summary>
        private void PlayerDeath(GameObject player)
        {
            playerAnimation.Die();
            StartCoroutine(StartDeathRoutine());
        }

        IEnumerator StartDeathRoutine()
        {
            yield return new WaitForSeconds(2f);
        }

        /// <summary>
        /// Shows a wait message, then 3, 2, 1 at one-second steps, and after about 4 seconds
        /// deactivates this GameObject, which also stops its running coroutines.
        /// </summary>
        IEnumerator WaitForRespawn()
        {
          _hud?.SetPlayerCountdownText("Wait for respawn");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("3");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("2");
            yield return new WaitForSeconds(1);
            _hud?.SetPlayerCountdownText("1");
            yield return new WaitForSeconds(1);
            
            gameObject.SetActive(false);
        }
        #endregion
    }
}

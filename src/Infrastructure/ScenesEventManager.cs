/*
 * Loads in-game scenes through the netcode scene manager one at a time and tells listeners when
 * the set is ready. InitializeGameScenes queues scenes under a group name together with a
 * ScenesGroupLoading tracker. TryStartNext loads the next scene on the server, and each
 * OnLoadEventCompleted reports the finished scene to the tracker before starting the next one.
 * When the tracker reports the in-game group complete, OnInGameSceneLoaded is raised; clients that
 * join late get the same event through a targeted client RPC after they synchronize.
 */
using System;
using System.Collections.Generic;
using Constants;
using Models;
using Models.Models;
using ScriptableObjects.Events;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Infrastructure
{
    public class ScenesEventManager : NetworkBehaviour
    {
        [Header("Events")]
        [SerializeField] VoidEventChannelSO OnInGameSceneLoaded;

        /// <summary>
        /// Scenes waiting to load, each with its load mode; _isLoading stays true while a load
        /// started by TryStartNext is pending.
        /// </summary>
        private readonly Queue<Tuple<string, LoadSceneMode>> _queue = new Queue<Tuple<string, LoadSceneMode>>();
        private bool _isLoading = false;

        private ScenesGroupLoading _currentScenesGroupLoading;
        
        public static ScenesEventManager Instance { get; private set; }

        /// <summary>
        /// Keeps a single instance: any later copy destroys its own GameObject, and the kept one
        /// survives scene loads.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            
            DontDestroyOnLoad(gameObject);
        }
        
        public override void OnNetworkSpawn()
        {
            if (IsServer)
            {
                NetworkManager.Singleton.SceneManager.OnSceneEvent += ScenesEventsHandler;
            }
        }

        public override void OnNetworkDespawn()
        {
            if (NetworkManager != null && IsServer)
            {
                NetworkManager.Singleton.SceneManager.OnSceneEvent -= ScenesEventsHandler;
            }
        }
        
        /// <summary>
        /// Replaces the current tracker with one for these scenes and subscribes to its completion
        /// before queuing. Loading starts only if nothing is already loading; otherwise the running
        /// chain picks up the new scenes.
        /// </summary>
        private void EnqueueAndStart(string scenesGroupName, params Tuple<string, LoadSceneMode>[] sceneNames)
        {
            _currentScenesGroupLoading = new ScenesGroupLoading(scenesGroupName, sceneNames);
            _currentScenesGroupLoading.OnScenesLoadingCompletion += ScenesLoadingCompletion;
            
            foreach (var sceneName in sceneNames)
                _queue.Enqueue(sceneName);

            if (!_isLoading)
                TryStartNext();
        }

        /// <summary>
        /// Loading is server-only; on a client this logs and returns without touching the queue.
        /// </summary>
        private void TryStartNext()
        {
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                Debug.LogWarning("Solo il Server/Host può avviare il caricamento di scene con NetworkSceneManager.");
                return;
            }

            // An empty queue ends the chain and drops the completion subscription.
            if (_queue.Count == 0)
            {
                _isLoading = false;
                NetworkManager.Singleton.SceneManager.OnLoadEventCompleted -= OnLoadEventCompleted;
                return;
            }
            
            _isLoading = true;

            // Assicura una singola sottoscrizione all'evento di completamento
            NetworkManager.Singleton.SceneManager.OnLoadEventCompleted -= OnLoadEventCompleted;
            NetworkManager.Singleton.SceneManager.OnLoadEventCompleted += OnLoadEventCompleted;
            
            // prende la prossima scena
            var next = _queue.Dequeue();
            SceneEventProgressStatus status = NetworkManager.Singleton.SceneManager.LoadScene(next.Item1, next.Item2);

            // These statuses are treated as a load that never began, so the scene is skipped and
            // the next one is tried at once, recursing until a load starts or the queue is empty.
            if (status == SceneEventProgressStatus.InternalNetcodeError ||
                status == SceneEventProgressStatus.InvalidSceneName ||
                status == SceneEventProgressStatus.SceneNotLoaded)
            {
                Debug.LogWarning($"LoadScene fallito o evento già in corso per: {next}. Si passa alla scena successiva.");
                TryStartNext();
            }
        }

        private void OnLoadEventCompleted(string sceneName,
            LoadSceneMode mode,
            List<ulong> clientsCompleted,
            List<ulong> clientsTimedOut)
        {
            // Reports the finished scene to the current tracker, then continues the chain.
            _currentScenesGroupLoading.SceneLoaded(sceneName);
            TryStartNext();
        }

        /// <summary>
        /// Detaches from the finished tracker and clears it; only the in-game group raises
        /// OnInGameSceneLoaded.
        /// </summary>
        private void ScenesLoadingCompletion(string scenesGroupName)
        {
            _currentScenesGroupLoading.OnScenesLoadingCompletion -= ScenesLoadingCompletion;
            _currentScenesGroupLoading = null;

            if (scenesGroupName == ScenesConstants.InGameScenesGroup)
            {
                OnInGameSceneLoaded?.RaiseEvent();
            }
        }
        
        /// <summary>
        /// Subscribed only on the server. When a main menu load completes, the cursor is shown and
        /// confined; when a client finishes synchronizing, only that client is sent the
        /// in-game-loaded event.
        /// </summary>
        private void ScenesEventsHandler(SceneEvent sceneEvent)
        {
            switch (sceneEvent.SceneEventType)
            {
                case SceneEventType.LoadComplete:
                {
                    if (sceneEvent.Scene.name == ScenesConstants.MainMenuScene)
                    {
                        Cursor.visible = true;
                        Cursor.lockState = CursorLockMode.Confined;
                    }
                    
                    break;
                }
                
                case SceneEventType.SynchronizeComplete:
                {
                    Debug.Log("Scene synchronized");

                    var clientRpcParams = new ClientRpcParams()
                    {
                        Send = new ClientRpcSendParams
                        {
                            TargetClientIds = new[] { sceneEvent.ClientId }
                        }
                    };
                
                    RaiseOnInGameSceneLoadedClientRpc(clientRpcParams);
                    
                    break;
                }
            }
        }
        
        [ClientRpc]
        private void RaiseOnInGameSceneLoadedClientRpc(ClientRpcParams clientRpcParams = default)
        {
            OnInGameSceneLoaded?.RaiseEvent();
        }

        /// <summary>
        /// Either flag value queues the Alba scene in Single mode under the in-game group, so
        /// completion raises OnInGameSceneLoaded.
        /// </summary>
        public void InitializeGameScenes(bool useTestEnvironmentScene)
        {
            if (useTestEnvironmentScene)
            {
                EnqueueAndStart(ScenesConstants.InGameScenesGroup,
                    new Tuple<string, LoadSceneMode>(ScenesConstants.AlbaScene, LoadSceneMode.Single)
                );
            }
            else
            {
                EnqueueAndStart(ScenesConstants.InGameScenesGroup,
                    new Tuple<string, LoadSceneMode>(ScenesConstants.AlbaScene, LoadSceneMode.Single)
                );
            }
        }
    }
}

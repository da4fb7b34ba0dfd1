/*
 * Spawns networked prefabs by name on the server and limits which clients see them. RequestSpawn
 * and RequestSpawnPlayer call HandleSpawnRequest or SpawnPlayer directly on the server, and
 * forward through server RPCs on a client. Both look up the prefab in the assigned
 * NetworkPrefabsList by its object name. Each request is recorded under its requester together
 * with its visibility, so OnClientConnected can hide non-Global objects from clients that join
 * later. The requester then learns the result through a targeted client RPC that raises
 * OnObjectSpawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Constants;
using Enums;
using Models;
using Unity.Netcode;
using UnityEngine;

namespace Infrastructure
{
    public partial class NetworkObjectSpawner : NetworkBehaviour
    {
        [Header("NetworkPrefabs List")]
        [SerializeField] private NetworkPrefabsList scriptableObject;
        
        private static NetworkObjectSpawner _instance;
        /// <summary>
        /// Finds the first spawner lazily and caches it; when none exists it logs and returns null,
        /// so callers must check.
        /// </summary>
        public static NetworkObjectSpawner Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                
                
                _instance = FindFirstObjectByType<NetworkObjectSpawner>();
                if (_instance == null)
                {
                    Debug.Log("No NetworkObjectSpawner found");
                    return null;
                }

                return _instance;
            }
            
        }
        
        /// <summary>
        /// Keyed by requesting client id. Each entry pairs the visibility used with the spawned
        /// object, which is null when nothing was spawned; OnClientConnected skips those entries.
        /// </summary>
        private readonly Dictionary<ulong, List<Tuple<SpawnVisibility, NetworkObject>>> spawnedObjects = new();

        /// <summary>
        /// Raised on the requesting client with the object's owner id and NetworkObjectId after a
        /// server spawn succeeds.
        /// </summary>
        public event Action<ulong, ulong> OnObjectSpawned;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            
            if (IsServer)
            {
                NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
            }
        }
        
        /// <summary>
        /// Hides private objects from a client that has just joined. Every recorded object that
        /// isn't Global is hidden from it unless that client requested the object. For example, an
        /// OwnerOnly object requested by client 1 is hidden when client 2 connects.
        /// </summary>
        private void OnClientConnected(ulong clientId)
        {
            foreach (KeyValuePair<ulong, List<Tuple<SpawnVisibility, NetworkObject>>> entry in spawnedObjects)
            {
                foreach (Tuple<SpawnVisibility, NetworkObject> spawnedObject in entry.Value)
                {
                    if (spawnedObject == null) continue;
                    if (spawnedObject.Item1 == SpawnVisibility.Global) continue;

                    NetworkObject networkObject = spawnedObject.Item2;
                    if (networkObject == null) continue;
                    
                    if (entry.Key == clientId) continue;
                    
                    networkObject.NetworkHide(clientId);
                    
                }
            }
        }
        
        public override void OnNetworkDespawn()
        {
            if (IsServer)
            {
                NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
            }
            
            base.OnNetworkDespawn();
        }

        /// <summary>
        /// Keeps the spawner, with its recorded spawns, alive across scene loads.
        /// </summary>
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }
        
        /// <summary>
        /// Makes a plain, non-networked copy that exists only on this peer, using the first entry
        /// whose prefab name matches; returns null when nothing matches.
        /// </summary>
        public GameObject RequestSpawnLocal(string prefabName)
        {
            Debug.Log("Instatiating local prefab: " + prefabName);
            GameObject prefab = scriptableObject.PrefabList.FirstOrDefault(item => item.Prefab.name == prefabName)?.Prefab;
            
            if(prefab != null)
            {
                return Instantiate(prefab);
            }

            return null;
        }
        
        public void RequestSpawn(string prefabName, Vector3 position, Quaternion rotation, SpawnVisibility visibility = SpawnVisibility.Global)
        {
            // Both checks return before any RPC, so an unknown name never reaches the server.
            if(scriptableObject == null)
            {
                Debug.Log("NetworkPrefabsList is not assigned.");
                return;
            }
            
            if (scriptableObject.PrefabList.Where(item => item.Prefab.name == prefabName).ToArray().Length == 0)
            {
                Debug.Log($"Prefab with name {prefabName} not found in NetworkPrefabsList.");
                return;
            }
                
            
            Debug.Log($"Request: {prefabName} at position {position} with rotation {rotation} and visibility {visibility}");
            Debug.Log($"OwnerClientId: {OwnerClientId}");
            Debug.Log($"LocalClientId: {NetworkManager.Singleton.LocalClientId}");
            
            // The requester is this peer's own client id, which later decides ownership and which
            // client is exempt from hiding.
            SpawnRequest request = new()
            {
                prefabName = prefabName, position = position, rotation = rotation, visibility = visibility, requesterId = NetworkManager.Singleton.LocalClientId
            };
            
            // Only the server can spawn network objects, so a client has to go through the server
            // RPC.
            if (IsServer)
            {
                Debug.Log($"The request is being requested by the server.");
                HandleSpawnRequest(request);
            }
            else {
                Debug.Log($"The request is being requested by the client {NetworkManager.Singleton.LocalClientId}.");
                RequestSpawnServerRpc(request);
            }
        }
        
        /// <summary>
        /// Same server-or-RPC split as RequestSpawn, but the requester id is passed in rather than
        /// taken from the local client.
        /// </summary>
        public void RequestSpawnPlayer(ulong requesterId, PlayerRole playerRole, GameTeam team)
        {
            if (IsServer)
            {
                Debug.Log($"The spawn player request is being requested by the server.");
                SpawnPlayer(requesterId, playerRole, team);
            }
            else {
                Debug.Log($"The spawn player request is being requested by the client {NetworkManager.Singleton.LocalClientId}.");
                RequestSpawnPlayerServerRpc(requesterId, playerRole, team);
            }
        }
         
        /// <summary>
        /// Picks the prefab by role and team: KNIGHT with A gives KnightPlayer1 and KNIGHT with B
        /// gives KnightPlayer2; any other role gives PriestPlayer1 or PriestPlayer2 the same way.
        /// The object becomes the requester's player object, placed at the helper's spawn point for
        /// that team and role with no rotation, and is destroyed with its scene.
        /// </summary>
        private void SpawnPlayer(ulong requesterId, PlayerRole playerRole, GameTeam team)
        {
            string prefabName = string.Empty;
            if (playerRole == PlayerRole.KNIGHT)
            {
                prefabName = team == GameTeam.A ? PrefabsNamesConstants.KnightPlayer1 : PrefabsNamesConstants.KnightPlayer2;
            }
            else
            {
                prefabName = team == GameTeam.A ? PrefabsNamesConstants.PriestPlayer1 : PrefabsNamesConstants.PriestPlayer2;
            }

            Vector3 spawnPosition = Player.PlayerSpawnPointsHelper.Instance.GetMySpawnPoint(team, playerRole);

            GameObject prefab = scriptableObject.PrefabList.FirstOrDefault(item => item.Prefab.name == prefabName)?.Prefab;
            
            NetworkManager.Singleton.SpawnManager.InstantiateAndSpawn(prefab?.GetComponent<NetworkObject>(),
                requesterId, destroyWithScene: true, isPlayerObject: true, position: spawnPosition, rotation: Quaternion.identity);
            
            Debug.Log($"Player {requesterId} spawned at position: {spawnPosition}");
        }

        /// <summary>
        /// Server only. Spawns according to the requested visibility, records the result under the
        /// requester, and notifies only the requester when an object was spawned.
        /// </summary>
        private void HandleSpawnRequest(SpawnRequest request)
        {
            if (!IsServer) return;

            GameObject prefab = scriptableObject.PrefabList.FirstOrDefault(item => item.Prefab.name == request.prefabName)?.Prefab;
            Debug.Log("Instatiating prefab: " + request.prefabName + " ...");

            Debug.Log("Getting the NetworkObject ...");
            NetworkObject obj = prefab?.GetComponent<NetworkObject>();

            NetworkObject spawnedObject = null;

            // A visibility with no case here, such as LocalOnly, leaves spawnedObject null; it is
            // still recorded, but no notification is sent.
            switch (request.visibility)
            {
                case SpawnVisibility.Global:
                    Debug.Log("Handling Global visibility");
                    spawnedObject = NetworkManager.Singleton.SpawnManager.InstantiateAndSpawn(obj,
                        request.requesterId, destroyWithScene: true, position: request.position, rotation: request.rotation);
                    break;

                // The requester owns this object, and every connected client except the requester
                // and the server has it hidden.
                case SpawnVisibility.OwnerOnly:
                    Debug.Log($"Handling OwnerOnly visibility {request.requesterId}");
                    spawnedObject = NetworkManager.Singleton.SpawnManager.InstantiateAndSpawn(obj,
                        request.requesterId, destroyWithScene: true, position: request.position, rotation: request.rotation);
                    HideObjectFromOthers(spawnedObject, request.requesterId);

                    if (request.requesterId != NetworkManager.ServerClientId)
                    {
                        spawnedObject.gameObject.SetActive(false);
                    }
                    
                    break;

                // Spawned only when this server is also a host, owned by this spawner's owner
                // rather than the requester, and hidden from every non-server client.
                case SpawnVisibility.HostOnly:
                    Debug.Log("Handling HostOnly visibility");
                    if (NetworkManager.Singleton.IsHost)
                    {
                        Debug.Log("Spawning object because i'm the host");
                        spawnedObject = NetworkManager.Singleton.SpawnManager.InstantiateAndSpawn(obj,
                            OwnerClientId, destroyWithScene: true, position: request.position, rotation: request.rotation);
                        HideObjectFromClients(spawnedObject);
                    }
                    break;
            }
            
            if(!spawnedObjects.ContainsKey(request.requesterId))
                spawnedObjects[request.requesterId] = new  List<Tuple<SpawnVisibility, NetworkObject>>();
            
            spawnedObjects[request.requesterId].Add(new Tuple<SpawnVisibility, NetworkObject>(request.visibility, spawnedObject));
            
            // Aims the RPC at the requester alone, so no other client gets OnObjectSpawned for
            // this object.
            ClientRpcParams clientRpcParams = new()
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new[] { request.requesterId }
                }
            };
            
            if (spawnedObject != null)
                NotifySpawnSuccessClientRpc(spawnedObject.OwnerClientId, spawnedObject.NetworkObjectId, clientRpcParams);
        }

        /// <summary>
        /// NetworkHide stops replicating the object to that client; the server's own id is skipped,
        /// so the host keeps seeing it.
        /// </summary>
        private void HideObjectFromOthers(NetworkObject networkObject, ulong ownerId)
        {
            Debug.Log($"hiding object {networkObject.name} from all clients except owner {ownerId}");
            foreach (ulong clientId in NetworkManager.Singleton.ConnectedClientsIds)
            {
                if (clientId == ownerId || clientId == NetworkManager.ServerClientId) continue;
                networkObject.NetworkHide(clientId);
            }
        }

        /// <summary>
        /// Same loop as HideObjectFromOthers without an owner exemption, leaving the object visible
        /// only on the host.
        /// </summary>
        private void HideObjectFromClients(NetworkObject networkObject)
        {
            Debug.Log($"Hiding object {networkObject.name} from all clients (only host can see it)");
            foreach (ulong clientId in NetworkManager.Singleton.ConnectedClientsIds)
            {
                if (clientId == NetworkManager.ServerClientId) continue;
                networkObject.NetworkHide(clientId);
            }
        }
        
        /// <summary>
        /// Runs only on the clients listed in clientRpcParams, here the requester, and passes both
        /// ids to OnObjectSpawned subscribers.
        /// </summary>
        [ClientRpc]
        private void NotifySpawnSuccessClientRpc(ulong networkObjectOwnerClientId, ulong networkObjectId, ClientRpcParams clientRpcParams = default)
        {
            Debug.Log($"Successfully spawned object with ID: {networkObjectId}, Owner ID: {networkObjectOwnerClientId}");

            OnObjectSpawned?.Invoke(networkObjectOwnerClientId, networkObjectId);
        }
    }
}

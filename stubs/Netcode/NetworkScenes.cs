// Stand-in for Netcode's NetworkSceneManager (Unity.Netcode): a load builds the scene through
// UnityEngine.SceneManagement, spawns its network objects, then raises the scene events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public enum SceneEventProgressStatus
    {
        None,
        Started,
        SceneNotLoaded,
        InvalidSceneName,
        InternalNetcodeError
    }

    public enum SceneEventType
    {
        LoadComplete,
        SynchronizeComplete
    }

    public class SceneEvent
    {
        public SceneEventType SceneEventType;
        public Scene Scene;
        public ulong ClientId;
    }

    public delegate void SceneEventDelegate(SceneEvent sceneEvent);

    public delegate void OnEventCompletedDelegateHandler(string sceneName, LoadSceneMode loadSceneMode,
        List<ulong> clientsCompleted, List<ulong> clientsTimedOut);

    public class NetworkSceneManager
    {
        private readonly NetworkManager _networkManager;

        internal NetworkSceneManager(NetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public event SceneEventDelegate OnSceneEvent;
        public event OnEventCompletedDelegateHandler OnLoadEventCompleted;

        /// <summary>Loads at once; every connected client is taken to have loaded it too.</summary>
        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!SceneManager.Builders.ContainsKey(sceneName)) return SceneEventProgressStatus.InvalidSceneName;
            SceneManager.LoadScene(sceneName, loadSceneMode);
            _networkManager.SpawnManager.SpawnSceneObjects();
            Raise(SceneEventType.LoadComplete, _networkManager.LocalClientId);
            OnLoadEventCompleted?.Invoke(sceneName, loadSceneMode, _networkManager.ConnectedClientsIds.ToList(), new List<ulong>());
            return SceneEventProgressStatus.Started;
        }

        internal void Raise(SceneEventType type, ulong clientId)
        {
            OnSceneEvent?.Invoke(new SceneEvent
            {
                SceneEventType = type, Scene = SceneManager.GetActiveScene(), ClientId = clientId
            });
        }
    }
}

using UnityEngine;

namespace Network.Host
{
    /// <summary>
    /// Main menu object, kept across scene loads, that holds the host's game manager.
    /// </summary>
    public class HostSingleton : MonoBehaviour
    {
        private static HostSingleton _instance;

        public static HostSingleton Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = FindFirstObjectByType<HostSingleton>();
                if (_instance == null)
                {
                    Debug.Log("No HostSingleton found");
                    return null;
                }

                return _instance;
            }
        }

        public HostGameManager GameManager { get; private set; }

        private void Awake()
        {
            if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            GameManager = new HostGameManager();
        }
    }
}

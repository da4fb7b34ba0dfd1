using Enums;
using ScriptableObjects.Objects;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Gives each team's knight and priest its own spawn point from the scene's spawn points asset.
    /// </summary>
    public class PlayerSpawnPointsHelper : MonoBehaviour
    {
        [SerializeField] private PlayerSpawnPointSO playerSpawnPoints;

        private static PlayerSpawnPointsHelper _instance;

        public static PlayerSpawnPointsHelper Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = FindFirstObjectByType<PlayerSpawnPointsHelper>();
                if (_instance == null)
                {
                    Debug.Log("No PlayerSpawnPointsHelper found");
                    return null;
                }

                return _instance;
            }
        }

        public Vector3 GetMySpawnPoint(GameTeam team, PlayerRole role)
        {
            if (team == GameTeam.A)
            {
                return role == PlayerRole.KNIGHT
                    ? playerSpawnPoints.PlayerOneSpawnPoint
                    : playerSpawnPoints.PlayerTwoSpawnPoint;
            }

            return role == PlayerRole.KNIGHT
                ? playerSpawnPoints.PlayerThreeSpawnPoint
                : playerSpawnPoints.PlayerFourSpawnPoint;
        }
    }
}

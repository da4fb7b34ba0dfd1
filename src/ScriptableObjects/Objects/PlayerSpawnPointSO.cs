/*
 * Holds four editable player spawn positions, one per player slot, with defaults at the corners x
 * ±12, z -12 or 16, height 1.5.
 */
using UnityEngine;

namespace ScriptableObjects.Objects
{
    public class PlayerSpawnPointSO : ScriptableObject
    {
        public Vector3 PlayerOneSpawnPoint = new Vector3(12, 1.5f, -12);
        public Vector3 PlayerTwoSpawnPoint = new Vector3(12, 1.5f, 16);
        public Vector3 PlayerThreeSpawnPoint = new Vector3(-12, 1.5f, 16);
        public Vector3 PlayerFourSpawnPoint = new Vector3(-12, 1.5f, -12);
    }
}

/*
 * Whenever the hammer's trigger touches a collider with PlayerHealth on itself or a parent, it
 * deals damage credited to the owner client of the assigned network object.
 */
using Unity.Netcode;
using UnityEngine;

namespace Player
{
    public class HammerAudioHandler : MonoBehaviour
    {
        [SerializeField] private NetworkObject networkObject;

        private void OnTriggerEnter(Collider other)
        {
            var playerHealth = other.GetComponentInParent<PlayerHealth>();
            if (playerHealth != null)
            {
                Debug.Log("hammer hit");
                playerHealth.TakeDamage(networkObject.OwnerClientId);
            }

        }
    }
}

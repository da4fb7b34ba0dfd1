using Managers;
using ScriptableObjects.Events;
using UI;
using Unity.Netcode;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The player's health: only the owner counts the hammer hits it takes, and the player dies
    /// once it reaches zero.
    /// </summary>
    public class PlayerHealth : NetworkBehaviour
    {
        [SerializeField] private int damage = 25;
        [SerializeField] private GameObjectEventChannelSO OnPlayerDeath;

        private int _health;
        private bool _isDead;
        private HUD _hud;

        public void SetMaxPlayerHealth(int maxHealth)
        {
            _health = maxHealth;
        }

        public void TakeDamage(ulong attackerClientId)
        {
            // A player's own hammer can touch its own body; that is not a hit.
            if (!IsOwner || _isDead || attackerClientId == OwnerClientId) return;

            _health -= damage;
            Debug.Log($"Hit by client {attackerClientId}, health: {_health}");
            AudioManager.Instance.PlayHitEffect();

            if (_hud == null)
            {
                _hud = FindFirstObjectByType<HUD>();
            }
            _hud?.SetHealthBar(_health);

            if (_health <= 0)
            {
                _isDead = true;
                OnPlayerDeath.RaiseEvent(gameObject);
            }
        }
    }
}

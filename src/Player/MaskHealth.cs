/*
 * Tracks mask health for the owning player. While the mask is worn, a coroutine subtracts one
 * point per second and shows it on the HUD; standing on a platform tagged MaskHealingPlatform adds
 * one point per second up to 30. Only the owner subscribes to the mask on/off channels and reacts
 * to triggers, so both loops run on that client alone. Reaching zero raises the broken event and
 * ends the drain, and the next healing tick raises the restored event. The _isDraining and
 * _isHealingRunning flags stop a second copy of either loop from starting.
 */
using System.Collections;
using JetBrains.Annotations;
using Managers;
using ScriptableObjects.Events;
using UI;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;


namespace Player
{
    public class MaskHealth : NetworkBehaviour
    {
        /// <summary>
        /// Starts at 30, the same cap the healing loop stops at; the drain counts it down one point
        /// per second.
        /// </summary>
        private int _maskHealth = 30;
        
        /// <summary>
        /// Loop condition for TakeMaskDamage; cleared by taking the mask off, by reaching zero or
        /// by ResetMaskHealth.
        /// </summary>
        private bool isMaskTakingDamage = false;
        /// <summary>
        /// Set when the drain reaches zero and cleared by the first healing tick, so OnMaskRestored
        /// fires once per break.
        /// </summary>
        private bool isMaskBroken = false;

        [SerializeField] private VoidEventChannelSO OnPutMaskOn;
        [SerializeField] private VoidEventChannelSO OnPutMaskOff;
        [SerializeField] private VoidEventChannelSO OnMaskBroken;
        [SerializeField] private VoidEventChannelSO OnMaskRestored;

        [CanBeNull] private HUD _hud;
        /// <summary>
        /// _isHealing is the healing loop's condition, while _isDraining and _isHealingRunning say
        /// whether each coroutine is still alive; a coroutine can outlast its condition by up to
        /// one second of waiting.
        /// </summary>
        private bool _isHealing = false;
        private bool _isDraining = false;
        private bool _isHealingRunning = false;

        private void Start()
        {
            if (!IsOwner) return;
            OnPutMaskOn.OnEventRaised += MaskIsPutOn;
            OnPutMaskOff.OnEventRaised += MaskIsPutOff;
            // The HUD may not exist yet at this point, so MaskIsPutOn and the healing loop look it
            // up again when this is null.
            _hud = FindFirstObjectByType<HUD>();
        }

        private void MaskIsPutOn()
        {
            Debug.Log("hud is null: " + (_hud == null));

            if (_hud == null)
            {
                _hud = FindFirstObjectByType<HUD>();
            }
            
            Debug.Log("Mask ON");
            Debug.Log("hud is null: " + (_hud == null));
            isMaskTakingDamage = true;
            // Putting the mask on again before the previous loop sees the flag cleared keeps that
            // loop draining, so only one loop drains at a time.
            if (!_isDraining) StartCoroutine(TakeMaskDamage());
        }

        private IEnumerator TakeMaskDamage()
        {
            _isDraining = true;
            while (isMaskTakingDamage)
            {
                Debug.Log("Mask Damaging");
                // Pre-decrement sends the new value, and the first tick comes at once: putting on
                // a full mask shows 29 immediately, then 28 a second later.
                _hud.SetHealthMaskBar(--_maskHealth);

                // The broken event fires on the tick that brings health from 1 to 0; the loop then
                // waits one more second before the cleared flag ends it.
                if (_maskHealth <= 0)
                {
                    isMaskTakingDamage = false;
                    isMaskBroken = true;
                    OnMaskBroken.RaiseEvent();
                }
                
                yield return new WaitForSeconds(1);
            }
            _isDraining = false;
        }

        private void MaskIsPutOff()
        {
            Debug.Log("Mask OFF");
            isMaskTakingDamage = false;
        }

        public void ResetMaskHealth()
        {
            Debug.Log("Reset Mask Health");
            // Restores the cap and ends the drain after its current wait, but leaves isMaskBroken
            // unchanged.
            _maskHealth = 30;
            isMaskTakingDamage = false;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsOwner) return;
            if (other.gameObject.tag.Equals("MaskHealingPlatform"))
            {
                Debug.Log("enter trigger");
                _isHealing = true;
                AudioManager.Instance.PlayHealingMaskEffect();
                // Healing stops either on leaving the platform or once health reaches 30,
                // whichever comes first; coming back before the loop ends keeps that loop.
                if (!_isHealingRunning) StartCoroutine(HealingMask());
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!IsOwner) return;
            if (other.gameObject.tag.Equals("MaskHealingPlatform"))
            {
                AudioManager.Instance.StopHealingMaskEffect();
                Debug.Log("exit trigger");
                // Only clears the flag; the running healing loop finishes its current one-second
                // wait and then exits.
                _isHealing = false;
            }
        }

        private IEnumerator HealingMask()
        {
            _isHealingRunning = true;
            while (_isHealing)
            {
                if (_hud == null)
                {
                    _hud = FindFirstObjectByType<HUD>();
                }
                Debug.Log("Mask healing");
                // From 28, ticks show 29 and then 30, and that second tick clears _isHealing so
                // the loop ends after one more wait. A mask already at 30 skips the increment but
                // still gets one tick.
                if (_maskHealth < 30)
                {
                    _hud.SetHealthMaskBar(++_maskHealth);
                }
                // This runs on the first tick after a break, when health has only just risen from
                // 0 to 1.
                if (isMaskBroken)
                {
                    OnMaskRestored.RaiseEvent();
                    isMaskBroken = false;
                }

                if (_maskHealth >= 30)
                {
                    _isHealing = false;
                }
                
                yield return new WaitForSeconds(1);
            }
            _isHealingRunning = false;
        }
    }
}

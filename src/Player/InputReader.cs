/*
 * Turns the generated input callbacks for the Player action map into plain C# events, so gameplay
 * code subscribes to this asset instead of to the input system. OnEnable builds the action wrapper
 * once, registers this object as its callback receiver and enables the map; from then on the input
 * system calls the On* methods. Button actions report true when performed and false when canceled.
 * Move and Look forward the current Vector2 on every callback phase.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    [CreateAssetMenu(fileName = "InputReader", menuName = "Input/InputReader")]
    public class InputReader : ScriptableObject, PlayerInputSystemActions.IPlayerActions
    {
        /// <summary>
        /// Created on the first OnEnable and kept afterwards, so SetCallbacks registers this
        /// receiver only once even if the asset is enabled again.
        /// </summary>
        PlayerInputSystemActions controls;

        /// <summary>
        /// Move and Look carry raw stick or pointer vectors; the bool events below are true on
        /// press and false on release.
        /// </summary>
        public event Action<Vector2> OnMoveEvent;
        public event Action<Vector2> OnLookEvent;
        public event Action<bool> OnSprintPressedEvent;
        public event Action<bool> OnJumpPressedEvent;
        public event Action<bool> OnAttackPressedEvent;
        public event Action<bool> OnLightAttackPressedEvent;
        public event Action<bool> OnInteractPressedEvent;

        private void OnEnable()
        {
            // Later OnEnable calls skip creation and only re-enable the existing map.
            if (controls == null)
            {
                controls = new PlayerInputSystemActions();
                controls.Player.SetCallbacks(this);
            }
            controls.Player.Enable();
        }

        public void OnInteract(InputAction.CallbackContext context)
        {
            // The started phase raises nothing, so listeners only hear performed as true and
            // canceled as false.
            if (context.performed)
            {
                OnInteractPressedEvent?.Invoke(true);
            }
            else if (context.canceled)
            {
                OnInteractPressedEvent?.Invoke(false);
            }
        }

        public void OnAttack(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                OnAttackPressedEvent?.Invoke(true);
            }
            else if (context.canceled)
            {
                OnAttackPressedEvent?.Invoke(false);
            }
        }

        public void OnLightAttack(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                OnLightAttackPressedEvent?.Invoke(true);
            }
            else if (context.canceled)
            {
                OnLightAttackPressedEvent?.Invoke(false);
            }
        }

        public void OnJump(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                OnJumpPressedEvent?.Invoke(true);
            }
            else if (context.canceled)
            {
                OnJumpPressedEvent?.Invoke(false);
            }
        }

        public void OnLook(InputAction.CallbackContext context)
        {
            // No phase filter here: the canceled callback also forwards its value, so a listener
            // sees the vector return to zero on release.
            OnLookEvent?.Invoke(context.ReadValue<Vector2>());
        }

        public void OnMove(InputAction.CallbackContext context)
        {
            OnMoveEvent?.Invoke(context.ReadValue<Vector2>());
        }

        public void OnSprint(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                OnSprintPressedEvent?.Invoke(true);
            }
            else if (context.canceled)
            {
                OnSprintPressedEvent?.Invoke(false);
            }
        }
    }
}

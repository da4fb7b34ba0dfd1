using Enums;
using Managers;
using ScriptableObjects.Events;
using Unity.Netcode;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Moves the owner's player with its input: walk, sprint, look, jump, a knight's attacks and
    /// mask. Disabled until the countdown ends.
    /// </summary>
    public class PlayerMovement : NetworkBehaviour
    {
        [SerializeField] private InputReader inputReader;
        [SerializeField] private PlayerAnimation playerAnimation;
        [SerializeField] private float walkSpeed = 3f;
        [SerializeField] private float runSpeed = 6f;
        [SerializeField] private float lookSensitivity = 1f;

        [Header("Events")]
        [SerializeField] private VoidEventChannelSO OnPutMaskOn;
        [SerializeField] private VoidEventChannelSO OnPutMaskOff;
        [SerializeField] private VoidEventChannelSO OnMaskBroken;
        [SerializeField] private VoidEventChannelSO OnMaskRestored;

        private PlayerRole _playerRole;
        private Vector2 _move;
        private Vector2 _look;
        private bool _isSprinting;
        private bool _isMaskOn;
        private bool _isMaskBroken;

        public void SetPlayerRole(PlayerRole role)
        {
            _playerRole = role;
        }

        private void OnEnable()
        {
            if (!IsOwner) return;

            inputReader.OnMoveEvent += Move;
            inputReader.OnLookEvent += Look;
            inputReader.OnSprintPressedEvent += Sprint;
            inputReader.OnJumpPressedEvent += Jump;
            inputReader.OnAttackPressedEvent += Attack;
            inputReader.OnLightAttackPressedEvent += LightAttack;
            inputReader.OnInteractPressedEvent += Interact;
            OnMaskBroken.OnEventRaised += MaskBroken;
            OnMaskRestored.OnEventRaised += MaskRestored;
        }

        private void OnDisable()
        {
            inputReader.OnMoveEvent -= Move;
            inputReader.OnLookEvent -= Look;
            inputReader.OnSprintPressedEvent -= Sprint;
            inputReader.OnJumpPressedEvent -= Jump;
            inputReader.OnAttackPressedEvent -= Attack;
            inputReader.OnLightAttackPressedEvent -= LightAttack;
            inputReader.OnInteractPressedEvent -= Interact;
            OnMaskBroken.OnEventRaised -= MaskBroken;
            OnMaskRestored.OnEventRaised -= MaskRestored;
        }

        private void Update()
        {
            if (!IsOwner) return;

            transform.Rotate(0f, _look.x * lookSensitivity * Time.deltaTime, 0f);

            if (_move == Vector2.zero)
            {
                playerAnimation.StopWalk();
                playerAnimation.StopRun();
                playerAnimation.Idle();
                AudioManager.Instance.StopWalkEffect();
                AudioManager.Instance.StopRunEffect();
                return;
            }

            playerAnimation.StopIdle();
            var speed = _isSprinting ? runSpeed : walkSpeed;
            transform.position += (transform.forward * _move.y + transform.right * _move.x) * (speed * Time.deltaTime);

            if (_isSprinting)
            {
                playerAnimation.StopWalk();
                playerAnimation.Run();
                AudioManager.Instance.StopWalkEffect();
                AudioManager.Instance.PlayRunEffect();
            }
            else
            {
                playerAnimation.StopRun();
                playerAnimation.Walk();
                AudioManager.Instance.StopRunEffect();
                AudioManager.Instance.PlayWalkEffect();
            }
        }

        private void Move(Vector2 direction)
        {
            _move = direction;
        }

        private void Look(Vector2 look)
        {
            _look = look;
        }

        private void Sprint(bool isPressed)
        {
            _isSprinting = isPressed;
        }

        private void Jump(bool isPressed)
        {
            if (isPressed)
            {
                playerAnimation.Jump();
            }
        }

        private void Attack(bool isPressed)
        {
            if (isPressed && _playerRole == PlayerRole.KNIGHT)
            {
                playerAnimation.HeavyAttack();
            }
        }

        private void LightAttack(bool isPressed)
        {
            if (isPressed && _playerRole == PlayerRole.KNIGHT)
            {
                playerAnimation.LightAttack();
            }
        }

        /// <summary>
        /// A knight's interact key puts the mask on, or takes it off; a broken mask cannot be worn
        /// until it is restored.
        /// </summary>
        private void Interact(bool isPressed)
        {
            if (!isPressed || _playerRole != PlayerRole.KNIGHT) return;

            if (_isMaskOn)
            {
                _isMaskOn = false;
                OnPutMaskOff.RaiseEvent();
            }
            else if (!_isMaskBroken)
            {
                _isMaskOn = true;
                playerAnimation.PutMask();
                AudioManager.Instance.PlayPutMaskEffect();
                OnPutMaskOn.RaiseEvent();
            }
        }

        private void MaskBroken()
        {
            _isMaskOn = false;
            _isMaskBroken = true;
        }

        private void MaskRestored()
        {
            _isMaskBroken = false;
        }
    }
}

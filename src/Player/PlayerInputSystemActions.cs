using System;
using UnityEngine.InputSystem;

/// <summary>
/// The player's controls, as Unity generates them from the project's input actions asset: the
/// "Player" map and its actions.
/// </summary>
public class PlayerInputSystemActions
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Look;
    private readonly InputAction m_Player_Attack;
    private readonly InputAction m_Player_LightAttack;
    private readonly InputAction m_Player_Interact;
    private readonly InputAction m_Player_Jump;
    private readonly InputAction m_Player_Sprint;

    public PlayerInputSystemActions()
    {
        m_Player = new InputActionMap("Player");
        m_Player_Move = m_Player.AddAction("Move");
        m_Player_Look = m_Player.AddAction("Look");
        m_Player_Attack = m_Player.AddAction("Attack");
        m_Player_LightAttack = m_Player.AddAction("LightAttack");
        m_Player_Interact = m_Player.AddAction("Interact");
        m_Player_Jump = m_Player.AddAction("Jump");
        m_Player_Sprint = m_Player.AddAction("Sprint");
    }

    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly PlayerInputSystemActions m_Wrapper;

        public PlayerActions(PlayerInputSystemActions wrapper)
        {
            m_Wrapper = wrapper;
        }

        public void Enable()
        {
            m_Wrapper.m_Player.Enable();
        }

        public void SetCallbacks(IPlayerActions instance)
        {
            AddCallbacks(m_Wrapper.m_Player_Move, instance.OnMove);
            AddCallbacks(m_Wrapper.m_Player_Look, instance.OnLook);
            AddCallbacks(m_Wrapper.m_Player_Attack, instance.OnAttack);
            AddCallbacks(m_Wrapper.m_Player_LightAttack, instance.OnLightAttack);
            AddCallbacks(m_Wrapper.m_Player_Interact, instance.OnInteract);
            AddCallbacks(m_Wrapper.m_Player_Jump, instance.OnJump);
            AddCallbacks(m_Wrapper.m_Player_Sprint, instance.OnSprint);
        }

        private static void AddCallbacks(InputAction action, Action<InputAction.CallbackContext> callback)
        {
            action.started += callback;
            action.performed += callback;
            action.canceled += callback;
        }
    }

    public interface IPlayerActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnLook(InputAction.CallbackContext context);
        void OnAttack(InputAction.CallbackContext context);
        void OnLightAttack(InputAction.CallbackContext context);
        void OnInteract(InputAction.CallbackContext context);
        void OnJump(InputAction.CallbackContext context);
        void OnSprint(InputAction.CallbackContext context);
    }
}

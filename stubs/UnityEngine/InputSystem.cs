// Stand-in for Unity's Input System (UnityEngine.InputSystem): action maps and actions with their
// started, performed and canceled callbacks. There are no devices: InputSystem.Press and Release
// play a key on an enabled map's action, by the map's and the action's names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal void Press(object value)
        {
            started?.Invoke(new CallbackContext(InputActionPhase.Started, value));
            performed?.Invoke(new CallbackContext(InputActionPhase.Performed, value));
        }

        internal void Release() => canceled?.Invoke(new CallbackContext(InputActionPhase.Canceled, null));

        public readonly struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(InputActionPhase phase, object value)
            {
                this.phase = phase;
                _value = value;
            }

            public InputActionPhase phase { get; }
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue value ? value : default;
        }
    }

    public enum InputActionPhase
    {
        Started,
        Performed,
        Canceled
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new();

        public InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            _actions.Add(action);
            return action;
        }

        public void Enable()
        {
            if (!InputSystem.EnabledMaps.Contains(this)) InputSystem.EnabledMaps.Add(this);
        }

        internal InputAction Find(string actionName) => _actions.FirstOrDefault(a => a.name == actionName);
    }

    public static class InputSystem
    {
        internal static readonly List<InputActionMap> EnabledMaps = new();

        /// <summary>Stand-in only: presses a key, a button (value 1) unless a value is given.</summary>
        public static void Press(string mapName, string actionName, object value = null)
        {
            foreach (var action in Actions(mapName, actionName)) action.Press(value ?? 1f);
        }

        /// <summary>Stand-in only: releases the key; a value read then is zero.</summary>
        public static void Release(string mapName, string actionName)
        {
            foreach (var action in Actions(mapName, actionName)) action.Release();
        }

        private static List<InputAction> Actions(string mapName, string actionName) =>
            EnabledMaps.Where(m => m.name == mapName).Select(m => m.Find(actionName)).Where(a => a != null).ToList();

        internal static void Reset() => EnabledMaps.Clear();
    }
}

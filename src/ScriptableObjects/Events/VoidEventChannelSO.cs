/*
 * A scriptable-object asset that notifies every subscribed handler with no payload, and does
 * nothing when there are none.
 */
using Enums;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / Void Event")]
    public class VoidEventChannelSO : ScriptableObject
    {
        public UnityAction OnEventRaised;

        public void RaiseEvent() 
        {
            OnEventRaised?.Invoke();
        }
    }
}

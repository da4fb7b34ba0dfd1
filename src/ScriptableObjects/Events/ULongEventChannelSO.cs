/*
 * A scriptable-object asset that forwards a ulong to every subscribed handler, and does nothing
 * when there are none.
 */
using Enums;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / ULong Event")]
    public class ULongEventChannelSO : ScriptableObject
    {
        public UnityAction<ulong> OnEventRaised;

        public void RaiseEvent(ulong value) 
        {
            OnEventRaised?.Invoke(value);
        }
    }
}

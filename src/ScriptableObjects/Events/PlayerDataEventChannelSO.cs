/*
 * A scriptable-object asset that forwards a PlayerData value to every subscribed handler, and does
 * nothing when no handler is attached.
 */
using Enums;
using Models;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / PlayerData Event")]
    public class PlayerDataEventChannelSO : ScriptableObject
    {
        public UnityAction<PlayerData> OnEventRaised;

        public void RaiseEvent(PlayerData value) 
        {
            OnEventRaised?.Invoke(value);
        }
    }
}

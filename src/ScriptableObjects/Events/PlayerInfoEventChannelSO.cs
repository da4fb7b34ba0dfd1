/*
 * A scriptable-object asset that forwards PlayerInfoArgs to every subscribed handler, and does
 * nothing when no handler is attached.
 */
using Enums;
using Models;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / PlayerInfo Event")]
    public class PlayerInfoEventChannelSO : ScriptableObject
    {
         public UnityAction<PlayerInfoArgs> OnEventRaised;
    
         public void RaiseEvent(PlayerInfoArgs value) 
         {
             OnEventRaised?.Invoke(value);
         }
    }
}

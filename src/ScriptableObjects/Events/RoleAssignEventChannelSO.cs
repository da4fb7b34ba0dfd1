/*
 * A scriptable-object asset that forwards a PlayerRole value to every subscribed handler, and does
 * nothing when there are none.
 */
using Enums;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / RoleAssign Event")]
    public class RoleAssignEventChannelSO : ScriptableObject
    {
         public UnityAction<PlayerRole> OnEventRaised;
    
         public void RaiseEvent(PlayerRole value) 
         {
             OnEventRaised?.Invoke(value);
         }
    }
}

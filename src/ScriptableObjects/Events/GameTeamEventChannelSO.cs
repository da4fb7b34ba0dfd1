/*
 * A scriptable-object asset that forwards a GameTeam value to every subscribed handler, and does
 * nothing when there are none.
 */
using Enums;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / Game Team Event")]
    public class GameTeamEventChannelSO : ScriptableObject
    {
        public UnityAction<GameTeam> OnEventRaised;

        public void RaiseEvent(GameTeam value) 
        {
            OnEventRaised?.Invoke(value);
        }
    }
}

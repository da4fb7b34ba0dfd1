/*
 * A scriptable-object asset that forwards a GameObject to every subscribed handler, and does
 * nothing when there are none.
 */
using Enums;
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjects.Events
{
    [CreateAssetMenu(menuName = "Events / Game Object Event")]
    public class GameObjectEventChannelSO : ScriptableObject
    {
        public UnityAction<GameObject> OnEventRaised;

        public void RaiseEvent(GameObject value) 
        {
            OnEventRaised?.Invoke(value);
        }
    }
}

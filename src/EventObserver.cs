using UnityEngine;

namespace Assets
{
    /// <summary>
    /// Handles its own event first, then hands it to each direct dependant. Dependants get
    /// HandleEvent, not RaiseEvent, so it goes no deeper.
    /// </summary>
    public abstract class EventObserver<LinkedType, EventKindType>  : MonoBehaviour
        where EventKindType : struct
    {
        /// <summary>
        /// For example, input is child node, which doesn't 
        /// want for other parents to know about his state, but 
        /// feel like OnReset, OnPadupdate e.t.c. are case,
        /// then child feels like the whole tree consists of
        /// two nodes: parent and itself.
        /// </summary>
        public abstract EventObserver<LinkedType, EventKindType>[] Dependants { get; }
        protected abstract void HandleEvent(EventObserver<LinkedType, EventKindType> source, EventKindType reason, LinkedType args);
        
        public void RaiseEvent(LinkedType t, EventKindType s)
        {
            HandleEvent(this, s, t);
            // Every dependant receives this observer as the source.
            foreach (var item in Dependants)
            {
                item.HandleEvent(this, s, t);
            }
        }
    }
}

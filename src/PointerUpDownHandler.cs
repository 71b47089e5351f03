/*
 * Turns a UI element into a hold button. Pressing raises onStateChanged with true and releasing
 * raises it with false, which is how the car controls set and clear their inputs.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets
{
    public sealed class PointerUpDownHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public event Action<bool> onStateChanged;

        public void OnPointerDown(PointerEventData eventData)
        {
            // The event is copied to a local before the null check, so it cannot become null
            // between the check and the call.
            var ev = onStateChanged;
            if (ev != null)
            {
                ev(true);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            var ev = onStateChanged;
            if (ev != null)
            {
                ev(false);
            }
        }
    }
}

/*
 * Hides its own GameObject on any frame the left mouse button goes down.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HideOnTapAnywhere : EventTrigger
{
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets
{
    public class FpsMeter : MonoBehaviour
    {
    }
}

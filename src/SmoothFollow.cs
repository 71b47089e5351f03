using UnityEngine;

namespace Assets
{
    /// <summary>
    /// The level's camera: put at the car's body with its offset, then follows the body smoothly.
    /// </summary>
    public sealed class SmoothFollow : MonoBehaviour
    {
        public Vector3 _offset = new Vector3(0, 1, -10);
        /// <summary>
        /// The share of the remaining distance covered per second.
        /// </summary>
        public float _smoothSpeed = 5f;

        private Rigidbody2D _target;

        public void SetStartPosition(Rigidbody2D target)
        {
            _target = target;
            transform.position = (Vector3)target.position + _offset;
        }

        private void LateUpdate()
        {
            if (_target == null)
                return;

            Vector3 goal = (Vector3)_target.position + _offset;
            transform.position += (goal - transform.position) * Mathf.Clamp01(_smoothSpeed * Time.deltaTime);
        }
    }
}

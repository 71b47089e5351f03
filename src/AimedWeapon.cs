/*
 * Turns a weapon mount toward the nearest target each update, within set limits. The target comes
 * from the level's TargetManager, found in Start. The target direction is mapped into the parent's
 * frame, reduced to a pitch inside the vertical limits, and approached with Slerp. When there is
 * no target, the mount eases back to its rest rotation.
 */
using UnityEngine;

namespace Assets
{
    public sealed class AimedWeapon : Weapon
    {
        private TargetManager _tm;
        private Transform _target;

        [Range(0.0f, 1.0f)]
        public float _cosDeviationLimit = 0.7f;

        [Range(0.0f, 1.0f)]
        public float _angularAgility = 0.1f;

        [Range(0.0f, 1.0f)]
        public float _angularAgilityFast = 0.5f;

        [Range(0.0f, 90.0f)]
        public float _verticalMaxAngle = 10.0f;

        [Range(0.0f, -90.0f)]
        public float _verticalMinAngle = -10.0f;

        public float _fastTargetAngle = 1;

        private void Start()
        {
            LevelManager lm = ScreenManager.Instance as LevelManager;
            if (lm != null)
            {
                _tm = lm.TargetManager;
            }
        }

        /// <summary>
        /// Does nothing unless Start found a LevelManager; with no target, targetRotation stays
        /// identity, so the weapon swings back to rest.
        /// </summary>
        protected override void UpdateInner()
        {
            if (_tm != null)
            {
                Quaternion targetRotation = Quaternion.identity;

                _target = _tm.ClosestTarget(transform);
                if (_target != null)
                {

                    Vector3 targetDir = (_target.position - transform.position).normalized;
                    Vector3 localDir = GetLocalDir(targetDir);
                    targetRotation = Quaternion.LookRotation(ConfineTargetVector(localDir), Vector3.up);

                }

                float angle = Quaternion.Angle(transform.localRotation, targetRotation);
                // When the remaining angle is below _fastTargetAngle, the slow agility is used,
                // otherwise the fast one, so large misalignments close quickly and small ones
                // settle gently.
                transform.localRotation = Quaternion.Slerp(transform.localRotation, targetRotation, _fastTargetAngle > angle ? _angularAgility : _angularAgilityFast);
            }
        }

        /// <summary>
        /// Removes sideways x, keeps the aim at least slightly forward, and limits pitch twice:
        /// first by clamping y, then by clamping the angle in degrees. For example, y = 0.5 gives
        /// asin 30°, which is clamped to 10° and returned as (0, sin 10°, cos 10°).
        /// </summary>
        private Vector3 ConfineTargetVector(Vector3 localDir)
        {
            localDir.z = Mathf.Max(0.1f, localDir.z);
            localDir.x = 0;
            localDir.y = Mathf.Clamp(localDir.y, -_cosDeviationLimit, _cosDeviationLimit);
            localDir = localDir.normalized;
            var angleRad = Mathf.Asin(localDir.y) * 180 / Mathf.PI;
            angleRad = Mathf.Clamp(angleRad, _verticalMinAngle, _verticalMaxAngle) * Mathf.PI / 180;
            localDir = new Vector3(0, Mathf.Sin(angleRad), Mathf.Cos(angleRad));
            return localDir;
        }

        /// <summary>
        /// Rotates the world direction by minus the parent's tilt in the XY plane and stores world
        /// x as local z (forward) and world y as local y, giving a pitch-only local vector.
        /// </summary>
        private Vector3 GetLocalDir(Vector3 v)
        {
            Vector3 f = transform.parent.rotation * Vector3.forward;
            f.z = 0.0f;
            f = f.normalized;

            float angle = Mathf.Asin(f.y);
            float y = Mathf.Sin(-angle);
            float x = Mathf.Cos(-angle);

            Vector3 r = Vector3.zero;
            r.z = x * v.x - y * v.y;
            r.y = y * v.x + x * v.y;

            return r;
        }
    }
}

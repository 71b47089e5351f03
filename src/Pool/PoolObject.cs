/*
 * Component for a pooled instance: Init marks it as owned by a pool, Push claims and places it,
 * and Return hands it back.
 */
using UnityEngine;

namespace Pool
{
    public class PoolObject : MonoBehaviour
    {
        private bool init = false;

        private bool _free = true;
        public bool free
        {
            get { return _free; }
            private set
            {
                _free = value;
            }
        }

        public void Init(Pool pool)
        {
            if (init == false)
            {
                init = true;
                if (gameObject.activeSelf == false)
                {
                    gameObject.SetActive(true);
                }
            }
        }
        public void Push(Vector3 pos, Quaternion rot)
        {
            // Marked busy before activation, so Pool.Get will not hand this instance out again
            // until Return sets it free.
            free = false;
            gameObject.transform.position = pos;
            gameObject.transform.rotation = rot;
            gameObject.SetActive(true);
        }
        public void Return()
        {
            // Only instances that went through Init are recycled under PoolManager.parent and
            // deactivated; any other instance is destroyed.
            if (init)
            {
                free = true;
                transform.SetParent(PoolManager.parent);
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}

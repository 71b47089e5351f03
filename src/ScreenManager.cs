/*
 * Base for screen managers, sharing one singleton Instance and holding invocation arguments.
 */
using UnityEngine;

namespace Assets
{
    public abstract class ScreenManager : Singleton<ScreenManager>
    {
        public virtual void Stop()
        {
        }

        public object InvokationArgs { get; internal set; }
    }
}

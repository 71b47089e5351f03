/*
 * Reassigns every material on this renderer a shader found again by the same name. Reading
 * renderer.materials gives this renderer its own material instances, so the change affects only
 * this object.
 */
using UnityEngine;

namespace Assets
{
    [RequireComponent(typeof(Renderer))]
    public sealed class ShaderRefresher : MonoBehaviour
    {
        void Start()
        {
            var renderer = GetComponent<Renderer>();
            for (var i = 0; i < renderer.materials.Length; i++)
            {
                renderer.materials[i].shader = Shader.Find(renderer.materials[i].shader.name);
            }
        }
    }
}

// 2D dynamic light renderer stand-in: keeps the light's material; nothing is drawn.
using UnityEngine;

namespace DynamicLight2D
{
    public class DynamicLight : MonoBehaviour
    {
        [SerializeField] Material lightMaterial;

        public Material LightMaterial => lightMaterial ? lightMaterial : (lightMaterial = new Material(Shader.Find("Sprites/Default")));

        /// <summary>The real light rebuilds its mesh against the colliders around it; there is no mesh here.</summary>
        public void Rebuild(bool force) { }
    }
}

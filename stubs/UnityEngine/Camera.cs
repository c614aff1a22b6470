// Stand-in for the Unity engine (UnityEngine): Camera, and Physics whose rays hit nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public float fieldOfView = 60;

        public static Camera main => Player.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled);

        /// <summary>
        /// A perspective projection from the camera's position, rotation and field of view; z is the depth.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var r = transform.rotation;
            var p = new Quaternion(-r.x, -r.y, -r.z, r.w) * (position - transform.position);
            var h = MathF.Tan(fieldOfView * MathF.PI / 360);
            return new Vector3(0.5f + p.x / (2 * p.z * h * Screen.width / Screen.height), 0.5f + p.y / (2 * p.z * h), p.z);
        }
    }

    public struct Ray(Vector3 origin, Vector3 direction)
    {
        public Vector3 origin = origin, direction = direction;
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }
    }
}

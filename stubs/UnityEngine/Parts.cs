// Stand-in for the Unity engine, not the engine: physics as spheres, cameras that list what they
// would draw, renderers, animators, particle systems, layers, the console and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
    }

    public static class Physics
    {
        private static IEnumerable<SphereCollider> Solid(int layerMask) =>
            Scene.Live<SphereCollider>().Where(c => c.enabled && !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (SphereCollider c in Solid(layerMask))
            {
                Vector3 fromCentre = ray.origin - c.transform.position;
                float along = Vector3.Dot(fromCentre, ray.direction);
                float outside = Vector3.Dot(fromCentre, fromCentre) - c.radius * c.radius;
                // A ray that starts inside a collider does not hit it.
                if (outside <= 0f || along * along < outside) continue;
                float distance = -along - MathF.Sqrt(along * along - outside);
                if (distance < 0f || distance > nearest) continue;
                nearest = distance;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Solid(layerMask).Where(c => Vector3.Distance(c.transform.position, position) < radius + c.radius).ToArray<Collider>();
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;

        // Only the centre of the view is asked for: a ray from the camera along its forward.
        public Ray ViewportPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);

        /// <summary>
        /// Stand-in only: the enabled renderers in the scene on a layer that this camera draws.
        /// </summary>
        public Renderer[] VisibleRenderers() =>
            Scene.Live<Renderer>().Where(r => r.enabled && (cullingMask & (1 << r.gameObject.layer)) != 0).ToArray();
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Stand-in only: the last trigger set, in place of the animation it would play.
        /// </summary>
        public string LastTrigger { get; private set; }

        public void SetTrigger(string name) => LastTrigger = name;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MainModule
        {
            internal ParticleSystem system;

            public MinMaxCurve startSpeed { get => system.speed; set => system.speed = value; }
            public MinMaxCurve startLifetime { get => system.lifetime; set => system.lifetime = value; }
        }

        private MinMaxCurve speed = 5f;
        private MinMaxCurve lifetime = 5f;

        public MainModule main => new MainModule { system = this };
        public bool isPlaying { get; private set; } = true;

        public void Play(bool withChildren = true) => SetPlaying(true, withChildren);
        public void Stop(bool withChildren = true) => SetPlaying(false, withChildren);

        private void SetPlaying(bool playing, bool withChildren)
        {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                p.isPlaying = playing;
        }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // Reads the layer list of ProjectSettings/TagManager.asset beside the program.
        public static int NameToLayer(string layerName) =>
            File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
                .SkipWhile(l => l.Trim() != "layers:").Skip(1).TakeWhile(l => l.TrimStart().StartsWith("-"))
                .Select(l => l.Trim().TrimStart('-').Trim()).ToList().IndexOf(layerName);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}

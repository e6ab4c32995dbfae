// Stand-in for Unity's rendering side, as the scripts touch it: assets that have only a name (missing art is a
// blank placeholder), renderers and filters that hold them, Camera, Animator, Font, and the AI and VFX pieces.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object { public Mesh(string name) { this.name = name; } }
    public class Sprite : Object { public Sprite(string name) { this.name = name; } }
    public class Font : Object { public Font(string name) { this.name = name; } }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; foreach (var f in source.floats) floats[f.Key] = f.Value; }
        public void SetFloat(string property, float value) => floats[property] = value;
        internal string Describe() => floats.Count == 0 ? name : name + " " + string.Join(" ", floats.Select(f => $"{f.Key}={f.Value:0.##}"));
    }

    public class Renderer : Component
    {
        Material shared;
        [System.NonSerialized] bool instanced;
        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
        /// <summary>As in Unity, reading material gives this renderer its own copy.</summary>
        public Material material
        {
            get
            {
                if (!instanced && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; instanced = true; }
                return shared;
            }
            set { shared = value; instanced = false; }
        }
        internal override string Describe() => "material " + (shared?.Describe() ?? "none");
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Hands back the shared mesh itself. Unity's MeshFilter.mesh getter gives the filter its
        /// own copy, as material does for a renderer.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
        internal override string Describe() => "mesh " + (sharedMesh?.name ?? "none");
    }

    public class Camera : Behaviour { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly List<string> triggers = new List<string>();
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// Every call appends, and nothing ever clears the list. Unity holds a trigger as one flag
        /// that is reset once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        internal override string Describe() =>
            "Animator" + string.Concat(bools.Where(b => b.Value).Select(b => " " + b.Key)) + string.Concat(triggers.Select(t => " trigger:" + t));
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public int playCount;
        public void Play() => playCount++;
        internal override string Describe() => "VisualEffect played " + playCount;
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    /// <summary>The walkable surface is the top of every solid BoxCollider (the floor).</summary>
    public static class NavMesh
    {
        /// <summary>
        /// areaMask is ignored, and every solid box top counts as walkable. Unity only samples the
        /// areas named in the mask.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (BoxCollider box in Engine.LiveComponents(typeof(BoxCollider)))
            {
                if (box.isTrigger || !box.enabled) continue;
                Vector3 c = box.WorldCenter, h = box.HalfExtents;
                Vector3 p = new Vector3(System.Math.Clamp(sourcePosition.x, c.x - h.x, c.x + h.x), c.y + h.y, System.Math.Clamp(sourcePosition.z, c.z - h.z, c.z + h.z));
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && d < best) { best = d; hit.position = p; hit.hit = true; }
            }
            return hit.hit;
        }
    }

    /// <summary>Walks straight to its destination.</summary>
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f;
        public Vector3 destination;
        [System.NonSerialized] bool moving;
        public bool SetDestination(Vector3 target) { destination = target; moving = true; return true; }
        void Update()
        {
            if (!moving || !enabled) return;
            transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
            if (transform.position == destination) moving = false;
        }
        internal override string Describe() => "NavMeshAgent to " + destination;
    }
}

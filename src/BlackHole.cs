/*
 * A vortex that pulls nearby enemies toward its centre every frame until life runs out. Then it
 * deals one radial hit, shows a ring and is destroyed. Create places the object and, for a real
 * vortex, records a SpawnHole event with its position and colour. Instances made with visualOnly
 * skip the pull and the hit and only last their lifetime.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>A vortex that pulls enemies in for a while, then collapses hitting all inside.</summary>
    public class BlackHole : MonoBehaviour
    {
        public Fighter owner;
        public HitInfo hit;
        public float radius = 4f, life = 2.2f, pull = 7f;
        public Color color;
        bool visualOnly;

        /// <summary>Opens a vortex; visualOnly ones (other players' events) only show.</summary>
        public static BlackHole Create(Fighter owner, Vector3 pos, Color color, bool visualOnly)
        {
            var go = new GameObject("BlackHole");
            // The cube is lifted one unit above pos, but the event records the unlifted pos.
            go.transform.position = pos + Vector3.up;
            VoxelFactory.Cube(go.transform, Vector3.zero, Vector3.one * 0.8f, Color.black, false);
            var b = go.AddComponent<BlackHole>();
            b.owner = owner; b.color = color; b.visualOnly = visualOnly;
            if (!visualOnly && NetSync.Recording) NetSync.Ev(EvOp.SpawnHole).Write(pos).Write(color);
            return b;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            life -= dt;
            var p = transform.position;
            if (!visualOnly && owner != null)
            {
                foreach (var f in Combat.Enemies(owner))
                {
                    var to = Combat.Flat(p - f.transform.position);
                    // Enemies farther than 1.5 × radius (6 at the default 4) are left alone. So
                    // are those within 0.3 of the centre, where normalizing a tiny vector would
                    // make them jitter.
                    if (to.magnitude > radius * 1.5f || to.magnitude < 0.3f) continue;
                    // The step is capped at the remaining distance so no one overshoots the
                    // centre. With pull 7 and dt 0.02, each step is 0.14.
                    f.transform.position += to.normalized * Mathf.Min(pull * dt, to.magnitude);
                }
                // The collapse runs on the frame life reaches zero. The object is destroyed that
                // same frame, so the hit lands only once.
                if (life <= 0f)
                {
                    Combat.Radial(owner, p, radius, hit, 10f);
                    Fx.Ring(p, radius, color, 40, 0f, 0.08f, 0.1f, 0.6f);
                }
            }
            if (life <= 0f) Destroy(gameObject);
        }
    }
}

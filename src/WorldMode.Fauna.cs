/*
 * Spawns and animates ambient animals around the player, each built from voxel cubes under a pivot
 * and recorded as a Critter. Each spawner first asks AmbientSpot for a point in a distance band
 * and gives up if none is found. Eagles join the flock system through FlockSlot and carry their
 * flock index; rabbits and deer keep a target, timer and speed that TickGround updates;
 * butterflies orbit a fixed target in TickButterfly. The tick methods animate the part transforms
 * built at spawn, so their order and offsets must match what the spawners create.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Ambient fauna beside the flocks: the gliding eagle, rabbits and deer, butterflies.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Puts a flock in the first index no live critter uses, else at the end.</summary>
        private int FlockSlot(Flock fl)
        {
            // A slot is free when no critter with a live transform points at it; this checks every
            // critter for every flock.
            for (int fi = 0; fi < flocks.Count; fi++)
            {
                bool inUse = false;
                foreach (Critter c in critters) if (c.flock == fi && c.t != null) { inUse = true; break; }
                // A free slot is overwritten in place, so flock indices held by live critters stay
                // valid.
                if (!inUse) { flocks[fi] = fl; return fi; }
            }
            flocks.Add(fl);
            return flocks.Count - 1;
        }

        /// <summary>A lone eagle, high up, on a one-bird flock that wanders like the others.</summary>
        private void SpawnEagle(Vector3 pp, Zone z)
        {
            if (!AmbientSpot(pp, 40f, 70f, out Vector3 at)) return;
            Flock fl = new Flock();
            // The eagle flies 28 to 40 above the ground point.
            fl.height = Random.Range(28f, 40f);
            fl.center = at + Vector3.up * fl.height;
            fl.dir = Quaternion.Euler(0f, Random.value * 360f, 0f) * Vector3.forward;
            int slot = FlockSlot(fl);
            // Ice zones get a pale plumage instead of brown.
            Color brown = z == Zone.Ice ? VoxelFactory.Hex("e8ecf2") : VoxelFactory.Hex("5a3a22");
            Color white = VoxelFactory.Hex("f4f0e6"), beak = VoxelFactory.Hex("ffb020");
            Transform t = CritterPivot(fl.center, "Aguia");
            Transform body = VoxelFactory.Pivot(t, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.5f, 0.4f, 1.1f), brown, false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0.12f, 0.65f), new Vector3(0.34f, 0.34f, 0.34f), white, false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0.08f, 0.88f), new Vector3(0.12f, 0.1f, 0.16f), beak, false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0.02f, -0.7f), new Vector3(0.5f, 0.06f, 0.4f), white, false, false, false, "v");
            // Wing pivots sit at the body's sides with the cube offset 0.9 outward, so a rotation
            // flaps from the shoulder.
            Transform wl = VoxelFactory.Pivot(body, new Vector3(-0.22f, 0.1f, 0.05f), "WingL");
            VoxelFactory.Cube(wl, new Vector3(-0.9f, 0f, 0f), new Vector3(1.8f, 0.06f, 0.6f), brown, false, false, false, "v");
            Transform wr = VoxelFactory.Pivot(body, new Vector3(0.22f, 0.1f, 0.05f), "WingR");
            VoxelFactory.Cube(wr, new Vector3(0.9f, 0f, 0f), new Vector3(1.8f, 0.06f, 0.6f), brown, false, false, false, "v");
            critters.Add(new Critter
            {
                kind = CritterKind.Bird, t = t, body = body, parts = new[] { wl, wr }, flock = slot,
                phase = Random.value * 10f, style = 1,
            });
        }

        /// <summary>A rabbit or a deer on open ground, 20 to 45 away.</summary>
        private void SpawnGround(Vector3 pp, CritterKind kind, Zone z)
        {
            if (!AmbientSpot(pp, 20f, 45f, out Vector3 at)) return;
            bool deer = kind == CritterKind.Deer;
            Color fur = deer ? VoxelFactory.Hex("a0683a")
                : z == Zone.Ice ? VoxelFactory.Hex("f4f6fa")
                : (Random.value < 0.5f ? VoxelFactory.Hex("9a8070") : VoxelFactory.Hex("c8b8a0"));
            Color light = VoxelFactory.Hex("f0e8dc"), dark = VoxelFactory.Hex("1a1420");
            Transform t = CritterPivot(at, deer ? "Cervo" : "Coelho");
            // Rabbits are built at 0.35 scale, deer at full size.
            float s = deer ? 1f : 0.35f;
            // Body height is 1.1 for deer and 0.55 × 0.35 = 0.1925 for rabbits; TickGround's baseY
            // repeats these values.
            Transform body = VoxelFactory.Pivot(t, new Vector3(0f, (deer ? 1.1f : 0.55f) * s, 0f), "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.5f, 0.5f, 1f) * s, fur, false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, -0.05f, -0.5f) * s, new Vector3(0.2f, 0.2f, 0.12f) * s, light, false, false, false, "v");
            Transform head = VoxelFactory.Pivot(body, new Vector3(0f, 0.35f, 0.5f) * s, "Head");
            VoxelFactory.Cube(head, new Vector3(0f, deer ? 0.2f : 0f, 0.1f) * s, new Vector3(0.34f, 0.34f, 0.44f) * s, fur, false, false, false, "v");
            VoxelFactory.Cube(head, new Vector3(0f, deer ? 0.2f : 0f, 0.34f) * s, new Vector3(0.1f, 0.08f, 0.04f) * s, dark, false, false, false, "v");
            foreach (float sg in new[] { -1f, 1f })
            {
                // Rabbits: long upright ears. Deer: small antlers.
                if (deer) VoxelFactory.Cube(head, new Vector3(sg * 0.15f, 0.55f, 0f), new Vector3(0.06f, 0.4f, 0.06f), VoxelFactory.Hex("d8c8a0"), false, false, false, "v");
                else VoxelFactory.Cube(head, new Vector3(sg * 0.08f, 0.4f, -0.05f) * s, new Vector3(0.08f, 0.5f, 0.06f) * s, fur, false, false, false, "v");
            }
            var legs = new Transform[4];
            int li = 0;
            // Legs go front-left, front-right, back-left, back-right, since the head faces +z;
            // TickGround pairs them by this order.
            foreach (var lp in new[] { new Vector2(-0.15f, 0.35f), new Vector2(0.15f, 0.35f), new Vector2(-0.15f, -0.35f), new Vector2(0.15f, -0.35f) })
            {
                legs[li] = VoxelFactory.Pivot(body, new Vector3(lp.x, -0.2f, lp.y) * s, "Leg");
                // Leg length is 0.9 for deer and 0.35 × 0.35 = 0.1225 for rabbits.
                float len = (deer ? 0.9f : 0.35f) * s;
                VoxelFactory.Cube(legs[li], new Vector3(0f, -len * 0.5f, 0f), new Vector3(0.1f * s, len, 0.1f * s), fur, false, false, false, "v");
                li++;
            }
            critters.Add(new Critter
            {
                kind = kind, t = t, body = body, parts = legs, target = at,
                phase = Random.value * 10f, timer = Random.Range(1f, 4f),
                speed = deer ? 3f : 2.5f,
            });
        }

        /// <summary>A butterfly fluttering over a spot near the player; at night they glow.</summary>
        private void SpawnButterfly(Vector3 pp)
        {
            if (!AmbientSpot(pp, 6f, 28f, out Vector3 at)) return;
            // Night above 0.5 switches to one glowing colour, passed as the bool to the wing
            // cubes.
            bool night = Background.I != null && Background.I.Night > 0.5f;
            string[] cols = { "ffd54a", "ff8a3a", "7ac8ff", "ff9ad8", "f4f4f4" };
            Color col = night ? VoxelFactory.Hex("d8ff7a") : VoxelFactory.Hex(cols[Random.Range(0, cols.Length)]);
            Transform t = CritterPivot(at + Vector3.up * 1.2f, "Borboleta");
            Transform body = VoxelFactory.Pivot(t, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.03f, 0.03f, 0.14f), VoxelFactory.Hex("2a2020"), false, false, false, "v");
            Transform wl = VoxelFactory.Pivot(body, new Vector3(-0.015f, 0f, 0f), "WingL");
            VoxelFactory.Cube(wl, new Vector3(-0.07f, 0f, 0f), new Vector3(0.14f, 0.01f, 0.14f), col, night, false, false, "v");
            Transform wr = VoxelFactory.Pivot(body, new Vector3(0.015f, 0f, 0f), "WingR");
            VoxelFactory.Cube(wr, new Vector3(0.07f, 0f, 0f), new Vector3(0.14f, 0.01f, 0.14f), col, night, false, false, "v");
            critters.Add(new Critter
            {
                kind = CritterKind.Butterfly, t = t, body = body, parts = new[] { wl, wr }, target = at,
                phase = Random.value * 10f, speed = Random.Range(0.6f, 1.2f),
            });
        }

        /// <summary>Loops lazily around its spot between 0.6 and 2 above the ground, wings beating.</summary>
        private void TickButterfly(Critter c, float t, float dt)
        {
            float a = t * c.speed + c.phase;
            // Overlapping sines loop the butterfly about 2.5 units across x and 2 across z around
            // its target.
            Vector3 p = c.target + new Vector3(Mathf.Sin(a) * 2f + Mathf.Sin(a * 2.3f) * 0.5f, 0f, Mathf.Cos(a * 0.8f) * 2f);
            // Height is 1.3 ± 0.7 over the local ground.
            p.y = AmbientGround(p.x, p.z) + 1.3f + Mathf.Sin(a * 3.1f) * 0.7f;
            Vector3 d = p - c.t.position;
            c.t.position = p;
            // Rotation is skipped for near-zero steps, where LookRotation has no direction.
            if (d.sqrMagnitude > 1e-6f) c.t.rotation = Quaternion.LookRotation(d);
            // Wings beat ±60 degrees, mirrored on each side.
            float flap = Mathf.Sin(t * 30f + c.phase) * 60f;
            c.parts[0].localRotation = Quaternion.Euler(0f, 0f, -flap);
            c.parts[1].localRotation = Quaternion.Euler(0f, 0f, flap);
        }

        /// <summary>
        /// Rabbits and deer graze, then wander to a spot nearby; a player closer than 7 sends them
        /// running the other way, three times as fast.
        /// </summary>
        private void TickGround(Critter c, Vector3 pp, float t, float dt)
        {
            Vector3 pos = c.t.position;
            Vector3 away = Combat.Flat(pos - pp);
            bool flee = away.magnitude < 7f;
            // Fleeing aims 10 units straight away and pins the timer at 1, so no wander pick
            // overrides it; a second after the player is out of range, a new spot is chosen.
            if (flee) { c.target = pos + away.normalized * 10f; c.timer = 1f; }
            c.timer -= dt;
            if (c.timer <= 0f)
            {
                // Pick a new spot within 8, then graze 2 to 6 seconds there.
                c.timer = Random.Range(2f, 6f);
                c.target = pos + new Vector3(Random.Range(-8f, 8f), 0f, Random.Range(-8f, 8f));
            }
            Vector3 to = Combat.Flat(c.target - pos);
            // Within 0.3 of the target the animal counts as arrived and stands still.
            bool moving = to.magnitude > 0.3f;
            if (moving)
            {
                // A fleeing deer runs at 9, a rabbit at 7.5.
                float spd = c.speed * (flee ? 3f : 1f);
                // Min stops the step from overshooting the target.
                pos += to.normalized * Mathf.Min(to.magnitude, spd * dt);
                c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(to), dt * 8f);
            }
            // Water is no place to graze: stop at its edge.
            if (gen != null && !inSky && gen.IsWater(pos.x, pos.z)) { pos = c.t.position; c.target = pos; }
            pos.y = AmbientGround(pos.x, pos.z);
            c.t.position = pos;
            // The gait phase advances at 9 per second, 16 when fleeing, and freezes at rest.
            c.phase += dt * (moving ? (flee ? 16f : 9f) : 0f);
            bool rabbit = c.kind == CritterKind.Rabbit;
            // Rabbits hop; deer trot with their legs.
            float baseY = rabbit ? 0.55f * 0.35f : 1.1f;
            // Moving rabbits hop up to 0.3 with the absolute sine.
            c.body.localPosition = new Vector3(0f, baseY + (rabbit && moving ? Mathf.Abs(Mathf.Sin(c.phase)) * 0.3f : 0f), 0f);
            // Legs 0 and 3 swing together and 1 and 2 opposite, a diagonal trot for deer; rabbit
            // legs stay straight.
            for (int i = 0; i < c.parts.Length; i++)
                c.parts[i].localRotation = Quaternion.Euler(moving && !rabbit ? Mathf.Sin(c.phase + (i == 0 || i == 3 ? 0f : Mathf.PI)) * 30f : 0f, 0f, 0f);
        }
    }
}

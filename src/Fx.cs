/*
 * Static entry points first write an event when NetSync records, then build the effect through the
 * singleton I. Particles are pooled Parts capped at 600, aged and recoloured in Update. Shapes are
 * GameObjects driven each frame by a tick callback that gets their age as a 0..1 fraction, and are
 * destroyed when life runs out. Banner, flash and slow motion live in static fields: OnGUI draws
 * the first two by unscaled time, and Update ends slow motion. Composite effects build their inner
 * effects inside NetSync.Local() so only the outer event is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Visual effects as plain objects of glowing boxes: particles, rings, pillars, arcs, bolts,
    /// and the screen feedback (banner, flash, floating texts, shake, slow motion). Every call
    /// made while NetSync records is also written as an event, in the order ReplayWorldFx reads
    /// it back; effects built from other effects write only their own event.
    /// </summary>
    public class Fx : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only by the same instance. While it is null, calls
        /// still record their events, and Text, Banner, Flash and Shake still work, but no
        /// particles or shapes are built.
        /// </summary>
        public static Fx I;
        /// <summary>Freezes particles and shapes (the world's menu while offline).</summary>
        public bool paused;

        /// <summary>
        /// When full, Spawn frees the oldest particle (index 0) to make room.
        /// </summary>
        const int MaxParts = 600;

        /// <summary>
        /// A pooled particle; shade caches which of four colour steps its material shows, and -1
        /// forces a material set on its first update.
        /// </summary>
        class Part
        {
            public Transform t;
            public Vector3 v;
            public Color c0, c1;
            public float size, life, age, grav;
            public int shade = -1;
        }
        /// <summary>
        /// A transient effect object; tick receives the shape and age / life in 0..1 each frame,
        /// and may be null.
        /// </summary>
        class Shape
        {
            public GameObject go;
            public float age, life;
            public System.Action<Shape, float> tick;
        }
        /// <summary>A floating text over a world point.</summary>
        public class Popup
        {
            public string text;
            public Vector3 pos;
            public Color color;
            /// <summary>
            /// born is scaled Time.time and life is in seconds; Text floors life at 0.05.
            /// </summary>
            public float size, born, life;
        }

        readonly List<Part> parts = new List<Part>();
        /// <summary>
        /// Freed particles are deactivated and pushed here, so Spawn can reuse their cubes instead
        /// of creating new ones.
        /// </summary>
        readonly Stack<Part> spare = new Stack<Part>();
        readonly List<Shape> shapes = new List<Shape>();
        /// <summary>
        /// Static so Text works without an instance; Text keeps at most 80 entries, dropping the
        /// oldest.
        /// </summary>
        public static readonly List<Popup> Popups = new List<Popup>();

        static string bannerTitle, bannerSub;
        static Color bannerCol, flashCol;
        /// <summary>
        /// The times start at -100 so no banner or flash shows before the first call.
        /// </summary>
        static float bannerAt = -100f, bannerDur, flashAt = -100f, flashDur;
        /// <summary>
        /// Unscaled time at which slow motion ends; 0 means none is active.
        /// </summary>
        static float slowUntil;

        void Awake() { I = this; }
        void OnDestroy()
        {
            if (I != this) return;
            I = null;
            // Restores timeScale if the instance dies during slow motion, which would otherwise
            // leave the game at 0.3.
            if (slowUntil > 0f) { Time.timeScale = 1f; slowUntil = 0f; }
        }

        void Update()
        {
            // Checked before the paused test and against unscaled time, so slow motion ends on
            // time even while effects are frozen.
            if (slowUntil > 0f && Time.unscaledTime >= slowUntil) { Time.timeScale = 1f; slowUntil = 0f; }
            if (paused) return;
            float dt = Time.deltaTime;
            // Iterates backwards so removals by Free don't skip the next element.
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                var p = parts[i];
                p.age += dt;
                // A particle whose cube was destroyed elsewhere is removed but not pooled (Free
                // returns early).
                if (p.age >= p.life || p.t == null) { Free(i); continue; }
                float k = p.age / p.life;
                p.v.y -= p.grav * dt;
                p.t.position += p.v * dt;
                // k runs 0..1 over life, so size shrinks to 30% of the start at the end; grav is
                // taken off vertical speed each frame.
                p.t.localScale = Vector3.one * (p.size * (1f - k * 0.7f));
                // the colour moves from c0 to c1 in four steps, so materials stay shared
                int shade = Mathf.Min(3, (int)(k * 4f));
                // The material is swapped only when the step changes: k 0.6 gives step 2, the
                // colour two thirds of the way from c0 to c1.
                if (shade != p.shade)
                {
                    p.shade = shade;
                    p.t.GetComponent<Renderer>().sharedMaterial = VoxelFactory.Unlit(Color.Lerp(p.c0, p.c1, shade / 3f));
                }
            }
            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                var s = shapes[i];
                s.age += dt;
                // Ends a shape when its object was destroyed elsewhere or its life is used up.
                if (s.go == null || s.age >= s.life)
                {
                    if (s.go != null) Destroy(s.go);
                    shapes.RemoveAt(i);
                    continue;
                }
                s.tick?.Invoke(s, s.age / s.life);
            }
        }

        void OnGUI()
        {
            Gui.Begin();
            // Unscaled time keeps flash and banner at real-time speed during slow motion.
            float now = Time.unscaledTime;
            if (now - flashAt < flashDur)
            {
                // Alpha is 0.6 × the fraction left: dur 0.2, 0.05 s in, gives a = 0.75 and alpha
                // 0.45.
                float a = 1f - (now - flashAt) / flashDur;
                Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(flashCol.r, flashCol.g, flashCol.b, 0.6f * a));
            }
            float age = now - bannerAt;
            if (bannerTitle != null && age < bannerDur)
            {
                // Fades in over the first 0.25 s and out over the last 0.5 s: dur 2 at age 1.8
                // gives a = 0.4.
                float a = Mathf.Clamp01(age * 4f) * Mathf.Clamp01((bannerDur - age) * 2f);
                float y = Gui.H * 0.22f;
                Gui.Rect(new Rect(0, y - 10f, Gui.W, 110f), new Color(0f, 0f, 0f, 0.35f * a));
                Gui.Text(new Rect(0, y, Gui.W, 56f), bannerTitle, 44, new Color(bannerCol.r, bannerCol.g, bannerCol.b, a), TextAnchor.MiddleCenter, 3);
                if (!string.IsNullOrEmpty(bannerSub))
                    Gui.Text(new Rect(0, y + 58f, Gui.W, 30f), bannerSub, 20, new Color(1f, 1f, 1f, 0.85f * a), TextAnchor.MiddleCenter, 1);
            }
        }

        // ---------------- particles and shapes ----------------

        void Free(int i)
        {
            var p = parts[i];
            parts.RemoveAt(i);
            // A Part whose cube is gone is dropped rather than returned to the pool.
            if (p.t == null) return;
            p.t.gameObject.SetActive(false);
            spare.Push(p);
        }

        void Spawn(Vector3 pos, Vector3 vel, Color c0, Color c1, float size, float life, float grav)
        {
            // At the cap the oldest live particle is recycled first, so new effects always show.
            if (parts.Count >= MaxParts) Free(0);
            Part p = spare.Count > 0 ? spare.Pop() : new Part();
            // Reused Parts keep their cube; only a brand-new Part creates one, under this object.
            if (p.t == null) p.t = VoxelFactory.Cube(transform, Vector3.zero, Vector3.one, c0, true, false, false, "fx").transform;
            p.t.gameObject.SetActive(true);
            p.t.position = pos;
            p.t.rotation = Quaternion.Euler(Random.Range(0f, 90f), Random.Range(0f, 90f), 0f);
            p.t.localScale = Vector3.one * size;
            // life is floored at 0.02 so age / life stays finite; shade -1 makes Update set the
            // material on the first frame.
            p.v = vel; p.c0 = c0; p.c1 = c1; p.size = size; p.life = Mathf.Max(0.02f, life); p.age = 0f; p.grav = grav; p.shade = -1;
            parts.Add(p);
        }

        Shape AddShape(string name, Vector3 pos, float life, System.Action<Shape, float> tick)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.transform.position = pos;
            // life is floored the same way, so the tick's age / life fraction stays finite.
            var s = new Shape { go = go, life = Mathf.Max(0.02f, life), tick = tick };
            shapes.Add(s);
            return s;
        }

        static Transform Box(Shape s, Vector3 local, Vector3 size, Color c)
        {
            return VoxelFactory.Cube(s.go.transform, local, size, c, true, false, false, "fx").transform;
        }

        /// <summary>Radius of a growing ring after t seconds: it starts at grow units per second and slows by exp(-2.5 t).</summary>
        public static float RingRadius(float radius, float grow, float t)
        {
            // This is the integral of a speed grow × e^(-2.5t), approaching radius + grow / 2.5.
            // Example: radius 0.3, grow 6, t 0.45 gives 0.3 + 6 × 0.675 / 2.5 ≈ 1.92. A negative
            // grow shrinks the ring.
            return radius + grow * (1f - Mathf.Exp(-2.5f * t)) / 2.5f;
        }

        // ---------------- the effects ----------------

        /// <summary>One particle moving at vel, pulled down by grav (negative rises), its colour going from c0 to c1.</summary>
        public static void Mote(Vector3 pos, Vector3 vel, Color c0, Color c1, float size, float life, float grav)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Mote);
                w.Write(pos); w.Write(vel); w.Write(c0); w.Write(c1); w.Write(size); w.Write(life); w.Write(grav);
            }
            if (I != null) I.Spawn(pos, vel, c0, c1, size, life, grav);
        }

        /// <summary>n particles thrown out at about speed, mostly upwards; spread widens the cone. c2 colours every other one.</summary>
        public static void Burst(Vector3 pos, Color c, int n, float speed, float size, float life, float grav = 6f, float spread = 1f, Color? c2 = null)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Burst);
                w.Write(pos); w.Write(c); w.Write(n); w.Write(speed); w.Write(size); w.Write(life); w.Write(grav); w.Write(spread);
                // A flag precedes the optional second colour so the reader knows whether one
                // follows.
                w.Write(c2.HasValue);
                if (c2.HasValue) w.Write(c2.Value);
            }
            if (I == null) return;
            // Each particle fades from its colour to the same colour at zero alpha.
            Color fade = new Color(c.r, c.g, c.b, 0f);
            for (int i = 0; i < n; i++)
            {
                // The direction is up plus a random offset of up to 1.5 × spread; spread 0 sends
                // all straight up. Speeds vary from 50% to 100%.
                Vector3 dir = (Vector3.up + Random.insideUnitSphere * spread * 1.5f).normalized;
                Color col = c2.HasValue && i % 2 == 1 ? c2.Value : c;
                I.Spawn(pos, dir * speed * Random.Range(0.5f, 1f), col, fade, size * Random.Range(0.7f, 1.2f), life * Random.Range(0.7f, 1.1f), grav);
            }
        }

        /// <summary>n fast small sparks along dir, in a cone of spread.</summary>
        public static void Sparks(Vector3 pos, Vector3 dir, Color c, int n, float speed, float spread = 0.35f, float life = 0.35f)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Sparks);
                w.Write(pos); w.Write(dir); w.Write(c); w.Write(n); w.Write(speed); w.Write(spread); w.Write(life);
            }
            if (I == null) return;
            // A near-zero dir falls back to straight up. Sparks start half-way to white, cool to
            // c, and are small with strong gravity (12).
            Vector3 d = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.up;
            Color hot = Color.Lerp(c, Color.white, 0.5f);
            for (int i = 0; i < n; i++)
            {
                Vector3 v = (d + Random.insideUnitSphere * spread).normalized * speed * Random.Range(0.6f, 1.1f);
                I.Spawn(pos, v, hot, c, 0.06f, life * Random.Range(0.6f, 1.2f), 12f);
            }
        }

        /// <summary>A flat ring of seg boxes at radius, growing at grow units per second (slowing down), thick and high, fading over life.</summary>
        public static void Ring(Vector3 center, float radius, Color c, int seg, float grow, float thick = 0.15f, float height = 0.1f, float life = 0.6f)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Ring);
                w.Write(center); w.Write(radius); w.Write(c); w.Write(seg); w.Write(grow); w.Write(thick); w.Write(height); w.Write(life);
            }
            if (I == null) return;
            // Clamped to 6..96 after the event was written, so the event holds the value as
            // passed.
            seg = Mathf.Clamp(seg, 6, 96);
            var boxes = new Transform[seg];
            var s = I.AddShape("Ring", center, life, null);
            for (int i = 0; i < seg; i++) boxes[i] = Box(s, Vector3.zero, Vector3.one, c);
            s.tick = (sh, k) =>
            {
                // The radius is recomputed from age each frame, so the ring's growth follows
                // RingRadius exactly.
                float r = RingRadius(radius, grow, sh.age);
                // Each box spans its share of the circumference plus 5% overlap: r 2 with 32 boxes
                // gives about 0.41.
                float len = 2f * Mathf.PI * r / seg * 1.05f;
                float fade = 1f - k;
                for (int i = 0; i < seg; i++)
                {
                    float a = i / (float)seg * Mathf.PI * 2f;
                    boxes[i].localPosition = new Vector3(Mathf.Cos(a) * r, height * 0.5f, Mathf.Sin(a) * r);
                    // Turned 90° minus the angle so each box lies along the circle.
                    boxes[i].localRotation = Quaternion.Euler(0f, 90f - a * Mathf.Rad2Deg, 0f);
                    // Only the thickness fades, shrinking to zero at the end of life.
                    boxes[i].localScale = new Vector3(len, height, thick * fade);
                }
            };
            // Run once now because the boxes were created at the centre with unit size.
            s.tick(s, 0f);
        }

        /// <summary>A column of light height tall and width wide that thins out over life.</summary>
        public static void Pillar(Vector3 pos, Color c, float height, float width, float life)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Pillar);
                w.Write(pos); w.Write(c); w.Write(height); w.Write(width); w.Write(life);
            }
            if (I == null) return;
            var s = I.AddShape("Pillar", pos, life, null);
            var core = Box(s, new Vector3(0f, height / 2f, 0f), new Vector3(width, height, width), c);
            var inner = Box(s, new Vector3(0f, height / 2f, 0f), new Vector3(width * 0.4f, height, width * 0.4f), Color.Lerp(c, Color.white, 0.6f));
            s.tick = (sh, k) =>
            {
                // The width falls as 1 - k², slowly at first and to zero at the end, while the
                // core grows 20% taller.
                float wk = width * (1f - k * k);
                core.localScale = new Vector3(wk, height * (1f + k * 0.2f), wk);
                inner.localScale = new Vector3(wk * 0.4f, height, wk * 0.4f);
            };
        }

        /// <summary>A jagged bolt from one point to another in segs pieces, each bend up to jitter aside.</summary>
        public static void Lightning(Vector3 from, Vector3 to, Color c, float jitter, int segs, float life)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Lightning);
                w.Write(from); w.Write(to); w.Write(c); w.Write(jitter); w.Write(segs); w.Write(life);
            }
            if (I == null) return;
            // Clamped to 1..64 segments after recording.
            segs = Mathf.Clamp(segs, 1, 64);
            var s = I.AddShape("Lightning", Vector3.zero, life, null);
            Vector3 prev = from;
            Color hot = Color.Lerp(c, Color.white, 0.5f);
            for (int i = 1; i <= segs; i++)
            {
                Vector3 next = Vector3.Lerp(from, to, i / (float)segs);
                // Inner points move by up to 2 × jitter; the last is left alone so the bolt ends
                // exactly at to.
                if (i < segs) next += Random.insideUnitSphere * jitter * 2f;
                Vector3 d = next - prev;
                var b = Box(s, (prev + next) * 0.5f, new Vector3(0.12f, 0.12f, d.magnitude), hot);
                // Guards LookRotation against a zero-length segment.
                if (d.sqrMagnitude > 1e-6f) b.rotation = Quaternion.LookRotation(d);
                prev = next;
            }
            // Solid for the first half, then each frame visible with a 60% chance, which makes it
            // flicker.
            s.tick = (sh, k) => sh.go.SetActive(k < 0.5f || Random.value < 0.6f);
            // Inside Local() the burst at the end point writes no event of its own.
            using (NetSync.Local()) Burst(to, c, 10, 5f, 0.1f, 0.4f, 6f, 1f);
        }

        /// <summary>A sweeping slash: an arc of arcDeg degrees at radius around pos, facing fwd, swept over life.</summary>
        public static void SlashArc(Vector3 pos, Vector3 fwd, float radius, float arcDeg, Color c, float life, bool flip, float width, float tilt)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.SlashArc);
                w.Write(pos); w.Write(fwd); w.Write(radius); w.Write(arcDeg); w.Write(c); w.Write(life); w.Write(flip); w.Write(width); w.Write(tilt);
            }
            if (I == null) return;
            Vector3 f = new Vector3(fwd.x, 0f, fwd.z);
            // fwd is flattened to the ground; a vertical or zero fwd falls back to world forward.
            if (f.sqrMagnitude < 1e-4f) f = Vector3.forward;
            var s = I.AddShape("Slash", pos, life, null);
            // tilt rolls the whole arc about its forward axis.
            s.go.transform.rotation = Quaternion.LookRotation(f.normalized) * Quaternion.Euler(0f, 0f, tilt);
            // One box per 8° of arc, 4 to 40 boxes: a 120° arc gives 15 boxes.
            int n = Mathf.Clamp(Mathf.RoundToInt(arcDeg / 8f), 4, 40);
            var boxes = new Transform[n];
            Color edge = Color.Lerp(c, Color.white, 0.4f);
            for (int i = 0; i < n; i++)
            {
                // Angles spread evenly from -arc/2 to +arc/2; flip mirrors them. n is at least 4,
                // so n - 1 is never zero.
                float a = (-arcDeg / 2f + arcDeg * i / (n - 1f)) * (flip ? -1f : 1f) * Mathf.Deg2Rad;
                // Each box is about its share of arc length plus 10%. The last third (i > 2n/3, so
                // i > 10 when n is 15) uses the lighter edge colour.
                boxes[i] = Box(s, new Vector3(Mathf.Sin(a) * radius, 0f, Mathf.Cos(a) * radius),
                    new Vector3(radius * arcDeg * Mathf.Deg2Rad / n * 1.1f, 0.05f, width), i > n * 2 / 3 ? edge : c);
                boxes[i].localRotation = Quaternion.Euler(0f, a * Mathf.Rad2Deg, 0f);
                // All boxes start hidden; the tick reveals them in order.
                boxes[i].gameObject.SetActive(false);
            }
            s.tick = (sh, k) =>
            {
                // the blade sweeps over the first half, the trail thins in the second
                int shown = Mathf.CeilToInt(Mathf.Clamp01(k * 2f) * n);
                // shown is ceil(min(1, 2k) × n): at k 0.25 with n 15, 8 boxes show. From k 0.5 on,
                // the width shrinks to zero.
                for (int i = 0; i < n; i++)
                {
                    boxes[i].gameObject.SetActive(i < shown);
                    var sc = boxes[i].localScale;
                    boxes[i].localScale = new Vector3(sc.x, sc.y, width * (1f - Mathf.Clamp01(k * 2f - 1f)));
                }
            };
            // Applies the first frame now, before Update ticks.
            s.tick(s, 0f);
        }

        /// <summary>A ghost of the model's boxes that rises and fades; alpha is its strength, rise the height it drifts over life.</summary>
        public static void Afterimage(CharacterModel m, Color c, float alpha, float life, float rise)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Afterimage);
                // The event carries the fighter's index instead of the model reference.
                w.Write(NetSync.FighterIndex(m)); w.Write(c); w.Write(life);
            }
            if (I == null || m == null || m.root == null) return;
            var s = I.AddShape("Afterimage", Vector3.zero, life, null);
            Color g = new Color(c.r, c.g, c.b, alpha);
            // Copies the world position, rotation and lossy scale of each enabled mesh, so the
            // ghost matches the pose at this instant.
            foreach (var r in m.root.GetComponentsInChildren<MeshRenderer>())
            {
                if (!r.enabled) continue;
                var b = VoxelFactory.Cube(s.go.transform, Vector3.zero, Vector3.one, g, true, false, false, "fx").transform;
                b.position = r.transform.position; b.rotation = r.transform.rotation; b.localScale = r.transform.lossyScale;
            }
            // The ghost moves straight up to rise over its life from where it was copied.
            s.tick = (sh, k) => sh.go.transform.position = Vector3.up * (rise * k);
        }

        /// <summary>A warp: the body dissolving into motes (into false) or gathering from them (into true).</summary>
        public static void Warp(Vector3 p, Color c, bool into)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Warp);
                w.Write(p); w.Write(c); w.Write(into);
            }
            if (I == null) return;
            // Everything below runs inside Local(), so only this Warp event is written.
            using (NetSync.Local())
            {
                Color fade = new Color(c.r, c.g, c.b, 0f);
                for (int i = 0; i < 24; i++)
                {
                    Vector3 off = Random.insideUnitSphere * 1.6f;
                    // Offsets are folded into the upper half and stretched 1.2× upward.
                    off.y = Mathf.Abs(off.y) * 1.2f;
                    // Gathering: each mote starts at its offset and moves -off / 0.35 for 0.35 s,
                    // so it reaches p as it goes from clear to c. Dissolving: motes leave from
                    // chest height at 3 × off and drift up (grav -1).
                    if (into) I.Spawn(p + off, -off / 0.35f, fade, c, 0.1f, 0.35f, 0f);
                    else I.Spawn(p + Vector3.up + off * 0.3f, off * 3f, c, fade, 0.1f, 0.5f, -1f);
                }
                // Gathering shrinks a ring from 1.6 (grow -3); dissolving grows one from 0.3 (grow
                // 6).
                Ring(p + Vector3.up * 0.05f, into ? 1.6f : 0.3f, c, 28, into ? -3f : 6f, 0.12f, 0.08f, 0.45f);
                Pillar(p, Color.Lerp(c, Color.white, 0.3f), 3f, 0.9f, 0.35f);
            }
        }

        /// <summary>An angel of light over a point: wings span wide, a halo, rising and fading.</summary>
        public static void Angel(Vector3 p, float span, float life)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Angel);
                w.Write(p); w.Write(span); w.Write(life);
            }
            if (I == null) return;
            var s = I.AddShape("Angel", p, life, null);
            Color gold = new Color(1f, 0.93f, 0.6f);
            // Body first, then a halo of 10 boxes at radius 0.3 and height 2.1.
            Box(s, new Vector3(0f, 1.2f, 0f), new Vector3(0.35f, 1.2f, 0.2f), Color.white);
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                Box(s, new Vector3(Mathf.Cos(a) * 0.3f, 2.1f, Mathf.Sin(a) * 0.3f), new Vector3(0.1f, 0.04f, 0.1f), gold);
            }
            for (int side = -1; side <= 1; side += 2)
                for (int f = 0; f < 5; f++)
                {
                    // Five feathers a side, each span / 10 wide, stepping outward and getting
                    // shorter: span 4 puts them at x 0.3, 0.7, 1.1, 1.5 and 1.9.
                    float x = side * (0.3f + f * span / 10f);
                    Box(s, new Vector3(x, 1.6f - f * 0.08f, -0.1f), new Vector3(span / 10f, 0.9f - f * 0.14f, 0.06f), f % 2 == 0 ? Color.white : gold);
                }
            s.tick = (sh, k) =>
            {
                sh.go.transform.position = p + Vector3.up * (k * 1.5f);
                // Scale grows 0 to 1 over the first 15% of life, holds, then shrinks to 0 over the
                // last 30%.
                sh.go.transform.localScale = Vector3.one * (k < 0.15f ? k / 0.15f : 1f - Mathf.Max(0f, k - 0.7f) / 0.3f);
            };
            s.tick(s, 0f);
        }

        /// <summary>An arcana card of the given kind standing at p, turned to face (degrees), spinning up and vanishing.</summary>
        public static void ArcanaCard(Vector3 p, int kind, float face)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Card);
                w.Write(p); w.Write(kind); w.Write(face);
            }
            if (I == null) return;
            Color[] cols = { new Color(1f, 0.83f, 0.3f), new Color(0.6f, 0.4f, 1f), new Color(0.39f, 0.9f, 1f), new Color(1f, 0.35f, 0.45f), new Color(0.45f, 1f, 0.55f) };
            // The colour is |kind| mod 5 and the pip count |kind| mod 7 + 1: kind 12 gives colour
            // 2 and 6 pips.
            Color col = cols[Mathf.Abs(kind) % cols.Length];
            // A card always lasts 1.2 s, whatever the caller.
            var s = I.AddShape("Card", p, 1.2f, null);
            s.go.transform.rotation = Quaternion.Euler(0f, face, 0f);
            Box(s, new Vector3(0f, 1.4f, 0f), new Vector3(0.8f, 1.25f, 0.04f), new Color(0.1f, 0.08f, 0.16f));
            Box(s, new Vector3(0f, 1.4f, 0.03f), new Vector3(0.66f, 1.1f, 0.02f), col);
            // the card's number as pips down its face
            int pips = Mathf.Abs(kind) % 7 + 1;
            for (int i = 0; i < pips; i++)
                Box(s, new Vector3(0f, 1.85f - i * 0.14f, 0.05f), new Vector3(0.1f, 0.08f, 0.02f), Color.white);
            s.tick = (sh, k) =>
            {
                sh.go.transform.position = p + Vector3.up * (k * 0.8f);
                // The spin speeds up as k² to 540° in all, one and a half turns.
                sh.go.transform.rotation = Quaternion.Euler(0f, face + k * k * 540f, 0f);
                // Shrinks to nothing over the last quarter of its life.
                sh.go.transform.localScale = Vector3.one * (1f - Mathf.Max(0f, k - 0.75f) * 4f);
            };
        }

        /// <summary>A mark on the ground of radius rad: kind 0 a filled disc, 1 a ring, 2 a cross of cracks.</summary>
        public static void Ground(Vector3 p, float rad, Color c, float life, int kind)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Ground);
                w.Write(p); w.Write(rad); w.Write(c); w.Write(life); w.Write((byte)kind);
            }
            if (I == null) return;
            var s = I.AddShape("Ground", p + Vector3.up * 0.04f, life, null);
            Color dim = new Color(c.r * 0.6f, c.g * 0.6f, c.b * 0.6f, c.a);
            if (kind == 0)
            {
                // Kind 0 stacks round(rad) squares, 1 to 6, each smaller, alternately dim, and
                // turned a further 45/rings degrees. The 0.71 factor puts the corners of the
                // largest square about on the rim.
                int rings = Mathf.Clamp(Mathf.RoundToInt(rad), 1, 6);
                for (int r = 0; r < rings; r++)
                    Box(s, Vector3.zero, new Vector3(rad * 2f * (1f - r / (float)rings), 0.02f + r * 0.005f, rad * 2f * (1f - r / (float)rings)) * 0.71f, r % 2 == 0 ? dim : c)
                        .localRotation = Quaternion.Euler(0f, r * 45f / rings, 0f);
            }
            // round(6 × rad) rim pieces, kept within 12..64.
            int seg = Mathf.Clamp(Mathf.RoundToInt(rad * 6f), 12, 64);
            // Kinds 0 and 1 get the rim and 2 and up get the cracks, so a negative kind draws no
            // boxes.
            if (kind == 1 || kind == 0)
                for (int i = 0; i < seg; i++)
                {
                    float a = i / (float)seg * Mathf.PI * 2f;
                    Box(s, new Vector3(Mathf.Cos(a) * rad, 0.02f, Mathf.Sin(a) * rad), new Vector3(0.12f, 0.04f, 2f * Mathf.PI * rad / seg), c)
                        .localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                }
            if (kind >= 2)
                for (int i = 0; i < 6; i++)
                {
                    // Six cracks about 60° apart with ±15° of random skew, each rad long and
                    // starting at the centre.
                    float a = i / 6f * 360f + Random.Range(-15f, 15f);
                    Quaternion q = Quaternion.Euler(0f, a, 0f);
                    Box(s, q * new Vector3(0f, 0.02f, rad * 0.5f), new Vector3(0.1f, 0.03f, rad), c).localRotation = q;
                }
            // Pops from 60% to full size over the first 10% of life and shrinks to zero over the
            // last 20%.
            s.tick = (sh, k) => sh.go.transform.localScale = Vector3.one * (k < 0.1f ? 0.6f + k * 4f : 1f - Mathf.Max(0f, k - 0.8f) * 5f);
        }

        /// <summary>A hit landing at p, sparks along the normal n; severity 0 light, 1 heavy, 2 and up critical.</summary>
        public static void Impact(Vector3 p, Vector3 n, Color c, float scale, int severity)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Impact);
                w.Write(p); w.Write(n); w.Write(c); w.Write(scale); w.Write((byte)severity);
            }
            if (I == null) return;
            using (NetSync.Local())
            {
                // Severity is clamped to 0..2. Light gives 6 sparks, 4 motes and no ring. Critical
                // gives 18 sparks, 12 motes and a ring growing at 10 × scale.
                int lvl = Mathf.Clamp(severity, 0, 2);
                Sparks(p, n, c, 6 + lvl * 6, 8f * scale, 0.5f, 0.25f + lvl * 0.08f);
                Burst(p, Color.Lerp(c, Color.white, 0.5f), 4 + lvl * 4, 3f * scale, 0.08f * scale, 0.3f, 4f, 1.2f);
                if (lvl >= 1) Ring(p, 0.2f * scale, c, 20, 5f * scale * lvl, 0.1f, 0.06f, 0.3f);
            }
        }

        /// <summary>A spell circle at from: kind sets how many rings and rune points it has; scale its size.</summary>
        public static void Spell(int kind, Vector3 from, float scale, float life, Color c)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Spell);
                w.Write((byte)kind); w.Write(from); w.Write(scale); w.Write(life); w.Write(c);
            }
            if (I == null) return;
            var s = I.AddShape("Spell", from + Vector3.up * 0.05f, life, null);
            // kind sets the rings (1 + kind mod 3) and the rune points (3 + kind mod 5): kind 7
            // gives 2 rings and 5 points.
            int rings = 1 + kind % 3, points = 3 + kind % 5;
            for (int r = 0; r < rings; r++)
            {
                // Each inner ring is 30% smaller than the outer one.
                float rad = scale * (1f - r * 0.3f);
                int seg = Mathf.Clamp(Mathf.RoundToInt(rad * 8f), 12, 48);
                for (int i = 0; i < seg; i++)
                {
                    float a = i / (float)seg * Mathf.PI * 2f;
                    Box(s, new Vector3(Mathf.Cos(a) * rad, 0f, Mathf.Sin(a) * rad), new Vector3(0.08f, 0.03f, 2f * Mathf.PI * rad / seg), c)
                        .localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                }
            }
            for (int i = 0; i < points; i++)
            {
                float a = i / (float)points * Mathf.PI * 2f;
                Box(s, new Vector3(Mathf.Cos(a) * scale * 0.7f, 0.02f, Mathf.Sin(a) * scale * 0.7f), Vector3.one * 0.14f * scale, Color.Lerp(c, Color.white, 0.5f));
            }
            s.tick = (sh, k) =>
            {
                // Turns 120° over its life and scales in over the first 15%, out over the last
                // 20%.
                sh.go.transform.rotation = Quaternion.Euler(0f, k * 120f, 0f);
                sh.go.transform.localScale = Vector3.one * (k < 0.15f ? k / 0.15f : 1f - Mathf.Max(0f, k - 0.8f) * 5f);
            };
            s.tick(s, 0f);
        }

        // ---------------- screen feedback ----------------

        /// <summary>A floating text over a world point, size times the base font, rising for life seconds.</summary>
        public static void Text(string text, Vector3 pos, Color c, float size, float life)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Text);
                // A null text is written as empty; the event is still recorded even though nothing
                // shows locally.
                w.Write(text ?? ""); w.Write(pos); w.Write(c); w.Write(size); w.Write(life);
            }
            if (string.IsNullOrEmpty(text)) return;
            // born uses scaled time, unlike the banner and flash.
            Popups.Add(new Popup { text = text, pos = pos, color = c, size = size, born = Time.time, life = Mathf.Max(0.05f, life) });
            // Keeps at most 80 popups by dropping the oldest.
            if (Popups.Count > 80) Popups.RemoveAt(0);
        }

        /// <summary>A large title with a subtitle across the screen for dur seconds.</summary>
        public static void Banner(string title, string sub, Color c, float dur)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Banner);
                w.Write(title ?? ""); w.Write(sub ?? ""); w.Write(c); w.Write(dur);
            }
            // A new banner replaces the current one and restarts its fade.
            bannerTitle = title; bannerSub = sub; bannerCol = c; bannerDur = dur; bannerAt = Time.unscaledTime;
        }

        /// <summary>The screen flashes in a colour and fades over dur seconds.</summary>
        public static void Flash(Color c, float dur)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Flash);
                w.Write(c); w.Write(dur);
            }
            // dur is floored at 0.01 so OnGUI's fade never divides by zero.
            flashCol = c; flashDur = Mathf.Max(0.01f, dur); flashAt = Time.unscaledTime;
        }

        /// <summary>
        /// Shaking is left to CameraRig when one exists; otherwise only the event is written.
        /// </summary>
        public static void Shake(float amount, float dur)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Shake);
                w.Write(amount); w.Write(dur);
            }
            CameraRig.I?.Shake(amount, dur);
        }

        /// <summary>Game time runs at 30% for dur real seconds.</summary>
        public static void SlowMo(float dur)
        {
            if (NetSync.Recording) NetSync.Ev(EvOp.SlowMo).Write(dur);
            if (I == null) return;
            Time.timeScale = 0.3f;
            // slowUntil is only extended, so a short call during a long slow motion doesn't cut it
            // short; Update restores timeScale 1 when it passes.
            slowUntil = Mathf.Max(slowUntil, Time.unscaledTime + dur);
        }
    }
}

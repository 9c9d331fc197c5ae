/*
 * Drives the world's night and climate each frame. UpdateNight sorts the night lights near the
 * player on the current level twice a second, powers the point lights of the nearest few, fades
 * every nearby glow by the night value, and zeroes glows left behind. SetGlow applies one
 * brightness factor to a light, its halo and its pool. UpdateClimate sets temperature and the
 * coldNear, heatNear and swampNear flags once a second; UpdateAirParticles reads those flags to
 * pick one kind of mote. UpdateOcclusion scans the realm's meshes five times a second and switches
 * those between camera and player to shadows-only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // The world's ambience: night lights, climate (temperature, breath), air particles and the
    // fading of what stands between the camera and the player.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// At most this many point lights are enabled at once; halos and pools are not limited.
        /// </summary>
        const int NightLitMax = 8;
        /// <summary>
        /// occluders is a cached renderer list refreshed every 2 seconds. occluding holds the
        /// renderers currently set to shadows-only, so only changes touch shadowCastingMode.
        /// </summary>
        readonly List<MeshRenderer> occluders = new List<MeshRenderer>();
        readonly HashSet<MeshRenderer> occluding = new HashSet<MeshRenderer>();
        float occlusionT, occluderScanT;

        void AddNightLight(Vector3 pos, Color col, float range, float intensity)
        {
            // Default glow: a point light, a 1.2 halo, no pool, flicker 0.05 and halo alpha 0.7.
            // The pool alpha has no effect here because poolSize is 0.
            AddNightGlow(pos, col, range, intensity, true, 1.2f, 0f, null, 0.05f, 0.7f, 0.55f);
        }

        /// <summary>
        /// A light of the night: an optional point light (only the nearest few are switched on), a
        /// halo sprite of haloSize and a pool of light of poolSize on the ground (at poolAt, or
        /// under pos); all fade in with the night.
        /// </summary>
        void AddNightGlow(Vector3 pos, Color col, float range, float intensity, bool light, float haloSize, float poolSize,
                          Vector3? poolAt, float flicker, float haloAlpha, float poolAlpha)
        {
            var go = new GameObject("NightLight");
            go.transform.SetParent(root, false);
            go.transform.position = pos;
            // Anything higher than 30 units below SkyY counts as a sky light. That decides which
            // level shows it and where its pool lies.
            var nl = new NightLight { tr = go.transform, col = col, baseIntensity = intensity, sky = pos.y > SkyY - 30f,
                                      flicker = flicker, haloAlpha = haloAlpha, poolAlpha = poolAlpha };
            if (light && intensity > 0f)
            {
                nl.light = go.AddComponent<Light>();
                nl.light.type = LightType.Point; nl.light.color = col; nl.light.range = range;
                // The light starts dark and disabled; only UpdateNight enables it, and only for
                // the nearest few.
                nl.light.intensity = 0f; nl.light.shadows = LightShadows.None; nl.light.enabled = false;
            }
            if (haloSize > 0f) nl.halo = GlowSprite(go.transform, pos, haloSize, col, false);
            if (poolSize > 0f)
            {
                // With no poolAt, the pool lies on SkyY for sky lights or on the terrain height
                // below, lifted 0.05 so it sits just above the surface.
                Vector3 at = poolAt ?? new Vector3(pos.x, nl.sky ? SkyY : gen.Ground(pos.x, pos.z), pos.z);
                nl.pool = GlowSprite(go.transform, at + Vector3.up * 0.05f, poolSize, col, true);
            }
            nightLights.Add(nl);
        }

        SpriteRenderer GlowSprite(Transform parent, Vector3 at, float size, Color col, bool flat)
        {
            var g = new GameObject(flat ? "Pool" : "Halo");
            g.transform.SetParent(parent, false);
            g.transform.position = at;
            // Pools are rotated 90 degrees on X to lie flat. Both sprites start with alpha 0 and
            // stay invisible until SetGlow raises it.
            if (flat) g.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            g.transform.localScale = Vector3.one * size;
            var sr = g.AddComponent<SpriteRenderer>();
            sr.sprite = HaloSprite();
            sr.sharedMaterial = PoolMat();
            sr.color = new Color(col.r, col.g, col.b, 0f);
            return sr;
        }

        // Twice a second: the nearest night lights of this level (sky or ground) are switched on
        // by the night, the others off; halos and pools follow the night with a flicker.
        void UpdateNight(Vector3 pp)
        {
            nightCheck -= Time.deltaTime;
            float night = Background.I != null ? Background.I.Night : 0f;
            if (nightCheck <= 0f)
            {
                // The nearby set and the lit set are rebuilt twice a second; fading still runs
                // every frame.
                nightCheck = 0.5f;
                nightNear.Clear();
                foreach (var nl in nightLights)
                    if (nl.tr != null && nl.sky == inSky && (nl.tr.position - pp).sqrMagnitude < 90f * 90f) nightNear.Add(nl);
                // Nearest first, so the first NightLitMax entries that have a Light are the ones
                // lit.
                nightNear.Sort((a, b) => (a.tr.position - pp).sqrMagnitude.CompareTo((b.tr.position - pp).sqrMagnitude));
                nightNearSet.Clear();
                foreach (var nl in nightNear) nightNearSet.Add(nl);
                nightKeep.Clear();
                int lit = 0;
                foreach (var nl in nightNear)
                    if (nl.light != null && lit < NightLitMax && night > 0.25f) { nightKeep.Add(nl); lit++; }
                // Only lights lit on the last pass are switched off, so the walk touches few
                // lights.
                foreach (var nl in nightLit)
                    if (nl.light != null && !nightKeep.Contains(nl)) nl.light.enabled = false;
                nightLit.Clear();
                foreach (var nl in nightKeep) { nl.light.enabled = true; nightLit.Add(nl); }
                // Lights that left the 90-unit range are zeroed once. The cur check skips the ones
                // already dark.
                foreach (var nl in nightLights)
                    if (!nightNearSet.Contains(nl) && nl.cur > 0f) SetGlow(nl, 0f);
            }
            float t = Time.time;
            foreach (var nl in nightNear)
            {
                if (nl.tr == null) continue;
                // Flicker scales brightness between 1 and 1 − flicker, e.g. 0.95 to 1 for 0.05.
                // The phase is shifted by the light's x so neighbours don't pulse together.
                float fl = 1f - nl.flicker * (0.5f + 0.5f * Mathf.Sin(t * 11f + nl.tr.position.x));
                // Brightness is 0 at night 0.2 and full at 0.7; at night 0.45 it is 0.5.
                SetGlow(nl, Mathf.Clamp01((night - 0.2f) / 0.5f) * fl);
            }
            if (player != null)
            {
                if (playerFill == null)
                {
                    // The fill light is made once, then follows 2.5 units above the player with
                    // intensity 0.6 × night.
                    playerFill = new GameObject("PlayerFill").AddComponent<Light>();
                    playerFill.type = LightType.Point; playerFill.range = 9f; playerFill.color = new Color(1f, 0.9f, 0.75f);
                }
                playerFill.transform.position = pp + Vector3.up * 2.5f;
                playerFill.intensity = night * 0.6f;
            }
        }

        void SetGlow(NightLight nl, float k)
        {
            // cur records the applied factor so UpdateNight can tell which lights still shine.
            nl.cur = k;
            if (nl.light != null) nl.light.intensity = nl.baseIntensity * k;
            if (nl.halo != null) nl.halo.color = new Color(nl.col.r, nl.col.g, nl.col.b, nl.haloAlpha * k);
            if (nl.pool != null) nl.pool.color = new Color(nl.col.r, nl.col.g, nl.col.b, nl.poolAlpha * k);
        }

        /// <summary>The temperature of a zone by day; the night takes up to 8 degrees off.</summary>
        public static float ZoneTemperature(Zone z, float night)
        {
            // Unlisted zones, including None, use 22. The desert at full night gives 36 − 8 = 28.
            float t = z == Zone.Ice ? -6f : z == Zone.Desert ? 36f : z == Zone.Volcano ? 42f : z == Zone.Swamp ? 27f
                    : z == Zone.Jungle ? 30f : z == Zone.Sky ? 18f : z == Zone.Ocean || z == Zone.Sea ? 19f : 22f;
            return t - 8f * night;
        }

        // The temperature eases toward the zone's; the cold shows the breath, the heat and the
        // swamp their own motes near the player.
        void UpdateClimate(Vector3 pp)
        {
            float night = Background.I != null ? Background.I.Night : 0f;
            climateTimer -= Time.deltaTime;
            if (climateTimer <= 0f)
            {
                climateTimer = 1f;
                // Dungeons use the None base with night fixed at 0.5, giving 18.
                temperature = ZoneTemperature(inDungeon ? Zone.None : curZone, inDungeon ? 0.5f : night);
                // The flags are 0 or 1: cold below 5 degrees, heat above 34. UpdateAirParticles
                // reads them.
                coldNear = temperature < 5f ? 1f : 0f;
                heatNear = temperature > 34f ? 1f : 0f;
                swampNear = curZone == Zone.Swamp ? 1f : 0f;
            }
            // The shown temperature moves at most 4 degrees a second toward the real one.
            tempShown = Mathf.MoveTowards(tempShown, temperature, Time.deltaTime * 4f);
            if (player == null || !player.IsAlive || coldNear <= 0f) return;
            breathTimer -= Time.deltaTime;
            if (breathTimer > 0f) return;
            // Every 2.2 seconds the player exhales four motes from 1.55 units up and 0.35 ahead.
            breathTimer = 2.2f;
            Vector3 mouth = pp + Vector3.up * 1.55f + player.facing * 0.35f;
            using (NetSync.Local())
                for (int i = 0; i < 4; i++)
                    Fx.Mote(mouth, player.facing * 0.6f + Random.insideUnitSphere * 0.15f + Vector3.up * 0.1f,
                        new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0f), 0.09f, 1.1f, 0f);
        }

        // Motes in the air around the player, by zone: snow, sand, embers, spores, fireflies at night.
        void UpdateAirParticles(Vector3 pp)
        {
            if (inDungeon || Fx.I == null) return;
            airFxT -= Time.deltaTime;
            if (airFxT > 0f) return;
            // One mote every 0.15 s, placed in a 28×28 area from 0.5 to 6 units up. The branches
            // give one kind of mote priority; the desert (36) also sets heatNear but shows sand
            // because its branch comes first.
            airFxT = 0.15f;
            float night = Background.I != null ? Background.I.Night : 0f;
            Vector3 at = pp + new Vector3(Random.Range(-14f, 14f), Random.Range(0.5f, 6f), Random.Range(-14f, 14f));
            using (NetSync.Local())
            {
                if (coldNear > 0f)
                    Fx.Mote(at + Vector3.up * 6f, new Vector3(0.4f, -1.2f, 0.2f), Color.white, new Color(1f, 1f, 1f, 0f), 0.08f, 4f, 0f);
                else if (curZone == Zone.Desert)
                    Fx.Mote(at, new Vector3(2.5f, 0.1f, 0.6f), new Color(0.9f, 0.78f, 0.55f, 0.6f), new Color(0.9f, 0.78f, 0.55f, 0f), 0.06f, 2f, 0f);
                else if (heatNear > 0f)
                    Fx.Mote(at - Vector3.up * 0.5f, Vector3.up * 1.4f, new Color(1f, 0.55f, 0.2f), new Color(1f, 0.2f, 0.1f, 0f), 0.07f, 2.2f, -0.1f);
                else if (swampNear > 0f)
                    Fx.Mote(at, Random.insideUnitSphere * 0.3f, new Color(0.6f, 0.85f, 0.4f, 0.7f), new Color(0.6f, 0.85f, 0.4f, 0f), 0.06f, 3f, -0.02f);
                else if (night > 0.5f && !inSky)
                    Fx.Mote(at, Random.insideUnitSphere * 0.4f, new Color(0.8f, 0.95f, 0.45f), new Color(0.9f, 0.75f, 0.4f, 0f), 0.07f, 2.6f, -0.05f);
            }
        }

        // Big meshes of the realm that stand between the camera and the player cast only shadows.
        void UpdateOcclusion()
        {
            if (player == null || cam == null || root == null) return;
            occlusionT -= Time.unscaledDeltaTime;
            if (occlusionT > 0f) return;
            // Occlusion is checked five times a second. occluderScanT loses 0.2 per check, so the
            // renderer rescan runs every tenth check.
            occlusionT = 0.2f;
            occluderScanT -= 0.2f;
            if (occluderScanT <= 0f)
            {
                occluderScanT = 2f;
                occluders.Clear();
                occluders.AddRange(root.GetComponentsInChildren<MeshRenderer>());
            }
            Vector3 head = player.transform.position + Vector3.up * 1.2f;
            Vector3 to = head - cam.transform.position;
            float dist = to.magnitude;
            if (dist < 0.01f) return;
            var ray = new Ray(cam.transform.position, to / dist);
            foreach (var r in occluders)
            {
                if (r == null) continue;
                Bounds b = r.bounds;
                // A mesh counts as between when its top is above the head and the camera ray
                // enters it more than 0.5 short of the head, unless the head is inside its bounds.
                bool between = b.max.y > head.y && b.IntersectRay(ray, out float enter) && enter < dist - 0.5f
                               && !b.Contains(head);
                // shadowCastingMode changes only when a renderer crosses between the two states.
                if (between == occluding.Contains(r)) continue;
                if (between) { occluding.Add(r); r.shadowCastingMode = ShadowCastingMode.ShadowsOnly; }
                else { occluding.Remove(r); r.shadowCastingMode = ShadowCastingMode.On; }
            }
        }
    }
}

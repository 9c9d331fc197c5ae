using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The sky: time of day (local, or the server's single clock), the region's mood (fog, sky
    /// colour, storm), the sun, and the ambient petals, snow and dust around the player.
    /// </summary>
    public class Background : MonoBehaviour
    {
        public static Background I;

        /// <summary>Where the ambient particles fall (the player).</summary>
        public Vector3 center;
        public float fogScale = 1f, petals, sunScale = 1f, regionSnow, regionDust;
        /// <summary>The sky realm: a starry violet night and a paler day.</summary>
        public bool celestial;
        /// <summary>True while the server drives the clock.</summary>
        public bool serverWeather;
        /// <summary>Seconds in one day.</summary>
        public float dayLength = 1200f;
        /// <summary>Time of day, 0 midnight, 0.5 noon.</summary>
        public float phase = 0.35f;

        Color fogTarget = new Color(0.81f, 0.9f, 0.94f), skyTarget = new Color(0.54f, 0.78f, 0.94f);
        Color fog, sky;
        float stormTarget, storm;
        float basePhase, clockAt, serverClock;
        float ambientTimer, thunderTimer = 8f;
        Light sun;

        /// <summary>How dark it is: 0 by day, 1 at night.</summary>
        public float Night => Mathf.Clamp01(Mathf.Cos(phase * Mathf.PI * 2f) * 1.6f + 0.3f);

        void Awake()
        {
            I = this;
            fog = fogTarget; sky = skyTarget;
            var go = new GameObject("Sun");
            go.transform.SetParent(transform, false);
            sun = go.AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.shadows = LightShadows.Soft;
            RenderSettings.fog = true;
        }

        void OnDestroy() { if (I == this) I = null; }

        /// <summary>The region's fog and sky colours and how stormy it is; the sky eases to them.</summary>
        public void SetMood(Color fogCol, Color skyCol, float stormy)
        {
            fogTarget = fogCol; skyTarget = skyCol; stormTarget = Mathf.Clamp01(stormy);
        }

        /// <summary>The server's clock: the phase of the day at its time now, and the length of a day.</summary>
        public void ApplyServerWorld(float serverPhase, float cycle, float now)
        {
            basePhase = serverPhase;
            if (cycle > 1f) dayLength = cycle;
            serverClock = now;
            clockAt = Time.unscaledTime;
            serverWeather = true;
            phase = Mathf.Repeat(basePhase, 1f);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float clock;
            if (serverWeather)
            {
                float since = Time.unscaledTime - clockAt;
                phase = Mathf.Repeat(basePhase + since / dayLength, 1f);
                clock = serverClock + since;
            }
            else
            {
                phase = Mathf.Repeat(phase + dt / dayLength, 1f);
                clock = Time.time;
            }
            float ease = 1f - Mathf.Exp(-dt * 1.5f);
            fog = Color.Lerp(fog, fogTarget, ease);
            sky = Color.Lerp(sky, skyTarget, ease);
            // storms come and go on the clock, so with the server's clock every player sees the same sky
            float gust = 0.6f + 0.4f * Mathf.PerlinNoise(clock / 90f, 0.37f);
            storm = Mathf.Lerp(storm, stormTarget * gust, ease);

            float night = Night;
            Color nightSky = celestial ? new Color(0.12f, 0.08f, 0.25f) : new Color(0.04f, 0.06f, 0.14f);
            Color dark = new Color(0.25f, 0.27f, 0.3f);
            Color skyNow = Color.Lerp(Color.Lerp(sky, nightSky, night), dark, storm * 0.5f);
            Color fogNow = Color.Lerp(Color.Lerp(fog, nightSky, night * 0.85f), dark, storm * 0.4f);
            RenderSettings.fogColor = fogNow;
            RenderSettings.fogDensity = 0.004f * fogScale * (1f + storm * 1.5f);
            var cam = Camera.main;
            if (cam != null) { cam.clearFlags = CameraClearFlags.SolidColor; cam.backgroundColor = skyNow; }
            if (sun != null)
            {
                float elev = (phase - 0.25f) * 360f;
                sun.transform.rotation = Quaternion.Euler(elev, 30f, 0f);
                sun.intensity = Mathf.Lerp(1.15f, 0.12f, night) * (1f - storm * 0.45f) * sunScale;
                sun.color = Color.Lerp(new Color(1f, 0.96f, 0.88f), new Color(0.55f, 0.6f, 0.9f), night);
            }
            Ambient(dt);
        }

        /// <summary>Petals, snow and dust drifting around center, and lightning in a storm; seen only here.</summary>
        void Ambient(float dt)
        {
            if (Fx.I == null) return;
            using (NetSync.Local())
            {
                ambientTimer -= dt;
                if (ambientTimer <= 0f)
                {
                    ambientTimer = 0.1f;
                    if (Random.value < petals * 0.6f)
                        Fx.Mote(Around(8f), new Vector3(Random.Range(0.3f, 0.8f), -0.5f, Random.Range(-0.3f, 0.3f)),
                            new Color(1f, 0.75f, 0.85f), new Color(1f, 0.9f, 0.95f, 0f), 0.07f, 5f, 0f);
                    for (int i = 0; i < Mathf.RoundToInt(regionSnow * 3f); i++)
                        Fx.Mote(Around(10f), new Vector3(Random.Range(-0.2f, 0.2f), -1.2f, Random.Range(-0.2f, 0.2f)),
                            Color.white, new Color(1f, 1f, 1f, 0f), 0.06f, 6f, 0f);
                    if (Random.value < regionDust * 0.8f)
                        Fx.Mote(Around(4f) + Vector3.down * 3f, new Vector3(2.5f, 0.2f, Random.Range(-0.5f, 0.5f)),
                            new Color(0.9f, 0.78f, 0.55f), new Color(0.9f, 0.78f, 0.55f, 0f), 0.09f, 2.5f, 0f);
                }
                if (storm > 0.3f)
                {
                    thunderTimer -= dt;
                    if (thunderTimer <= 0f)
                    {
                        thunderTimer = Random.Range(6f, 16f) / storm;
                        Vector3 at = center + new Vector3(Random.Range(-40f, 40f), 0f, Random.Range(-40f, 40f));
                        Fx.Lightning(at + Vector3.up * 45f, at, new Color(0.8f, 0.85f, 1f), 1.2f, 10, 0.25f);
                        Sfx.Play(Snd.Thunder, 0.5f * storm, Random.Range(0.8f, 1.1f), 0f);
                    }
                }
            }
        }

        Vector3 Around(float height)
        {
            return center + new Vector3(Random.Range(-14f, 14f), height * Random.Range(0.6f, 1f), Random.Range(-14f, 14f));
        }
    }
}

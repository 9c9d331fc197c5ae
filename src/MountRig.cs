using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A mount's voxel rig (Companions.BuildMount) and its animation: legs swing with the ground
    /// speed, wings beat while flying, and a calm mount only breathes and looks around.
    /// </summary>
    public class MountRig : MonoBehaviour
    {
        public Companions.Rig rig;
        public MountDef def;
        public int index;
        public bool calm;       // display mount (stable): stands still
        public bool flying;     // wings spread and beat, legs tucked
        Vector3 lastPos;
        float phase, speed;

        /// <summary>Builds mount <paramref name="idx"/> under <paramref name="parent"/>.</summary>
        public static MountRig Preview(Transform parent, int idx)
        {
            var go = new GameObject("Montaria");
            go.transform.SetParent(parent, false);
            var m = go.AddComponent<MountRig>();
            m.index = Mathf.Clamp(idx, 0, Companions.Mounts.Length - 1);
            m.def = Companions.Mount(m.index);
            m.rig = Companions.BuildMount(go.transform, m.def);
            m.lastPos = go.transform.position;
            return m;
        }

        void Update()
        {
            float dt = Mathf.Max(Time.deltaTime, 1e-4f);
            Vector3 p = transform.position;
            Vector3 d = p - lastPos; d.y = 0f;
            lastPos = p;
            speed = Mathf.Lerp(speed, calm ? 0f : d.magnitude / dt, dt * 8f);
            Animate(Time.time, dt);
        }

        void Animate(float t, float dt)
        {
            if (rig == null || rig.body == null) return;
            float move = Mathf.Clamp01(speed / 8f);
            phase += dt * (4f + speed * 1.2f);
            // Gait: diagonal legs together; folded under the body in flight.
            for (int i = 0; i < rig.legs.Count; i++)
            {
                float sw = flying ? -50f : Mathf.Sin(phase + (i == 0 || i == 3 ? 0f : Mathf.PI)) * 35f * move;
                rig.legs[i].localRotation = Quaternion.Euler(sw, 0f, 0f);
            }
            float breathe = Mathf.Sin(t * 1.8f) * 0.02f;
            float bob = flying ? Mathf.Sin(t * 2.4f) * 0.15f : Mathf.Abs(Mathf.Sin(phase)) * 0.08f * move;
            rig.body.localPosition = new Vector3(0f, rig.bodyY + bob + breathe, 0f);
            if (rig.head != null)
                rig.head.localRotation = Quaternion.Euler(Mathf.Sin(phase * 0.5f) * 4f * move, calm ? Mathf.Sin(t * 0.4f) * 20f : 0f, 0f);
            for (int i = 0; i < rig.tailSegs.Count; i++)
                rig.tailSegs[i].localRotation = Quaternion.Euler(0f, Mathf.Sin(t * 2f - i * 0.6f) * 8f, 0f);
            if (rig.tail != null && rig.tailSegs.Count == 0)
                rig.tail.localRotation = Quaternion.Euler(0f, Mathf.Sin(t * 3f) * 12f, 0f);
            // Wings: folded along the back on the ground, beating in the air.
            float flap = flying ? Mathf.Sin(t * 4f) * 35f : (calm ? -70f + Mathf.Sin(t) * 3f : -70f);
            if (rig.wingL != null) rig.wingL.localRotation = Quaternion.Euler(0f, 0f, -flap);
            if (rig.wingR != null) rig.wingR.localRotation = Quaternion.Euler(0f, 0f, flap);
            float tip = flying ? Mathf.Sin(t * 4f - 0.6f) * 20f : -60f;
            if (rig.wingTipL != null) rig.wingTipL.localRotation = Quaternion.Euler(0f, 0f, -tip);
            if (rig.wingTipR != null) rig.wingTipR.localRotation = Quaternion.Euler(0f, 0f, tip);
        }
    }
}

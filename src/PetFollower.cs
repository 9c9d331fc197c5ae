using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A pet that trots after its owner: it keeps a spot just behind and beside the target,
    /// runs faster the farther it lags, jumps to the target when left far behind, and sits
    /// still facing its owner when close. Birds fly at shoulder height.
    /// </summary>
    public class PetFollower : MonoBehaviour
    {
        public const float Near = 0.6f;      // close enough to the follow spot: stand still
        public const float FarSnap = 25f;    // farther than this: reappear beside the owner
        public const float MaxSpeed = 14f;

        public Transform target;
        public Companions.Rig rig;
        public PetDef def;
        public int index, accessory;
        public string petName = "";
        public bool moving;
        float phase;

        public bool IsBird => def != null && def.kind == PetKind.Bird;

        /// <summary>Builds pet <paramref name="idx"/> with accessory <paramref name="accessory"/> under <paramref name="parent"/>.</summary>
        public static PetFollower Spawn(Transform parent, int idx, int accessory, Transform target)
        {
            var go = new GameObject("Mascote");
            go.transform.SetParent(parent, false);
            var p = go.AddComponent<PetFollower>();
            p.index = Mathf.Clamp(idx, 0, Companions.PetCount - 1);
            p.accessory = accessory;
            p.def = Companions.Pet(p.index);
            p.rig = Companions.BuildPet(go.transform, p.def, accessory);
            p.target = target;
            if (target != null) go.transform.position = p.FollowSpot();
            return p;
        }

        /// <summary>Where the pet wants to be: behind the owner and a little to its right.</summary>
        public Vector3 FollowSpot()
        {
            Vector3 fw = target.forward; fw.y = 0f;
            if (fw.sqrMagnitude < 1e-4f) fw = Vector3.forward;
            fw.Normalize();
            Vector3 right = new Vector3(fw.z, 0f, -fw.x);
            return target.position - fw * 1.4f + right * 0.9f;
        }

        void Update()
        {
            Step(Time.deltaTime);
        }

        public void Step(float dt)
        {
            // Its owner is gone (a player who left): the pet goes too.
            if (target == null) { Destroy(gameObject); return; }
            Vector3 pos = transform.position;
            Vector3 goal = FollowSpot();
            Vector3 to = goal - pos; to.y = 0f;
            float dist = to.magnitude;
            if (dist > FarSnap) { pos = goal; dist = 0f; }
            moving = dist > Near;
            if (moving)
            {
                // The farther behind, the faster it runs, up to MaxSpeed.
                float spd = Mathf.Min(MaxSpeed, 2f + dist * 2.5f);
                pos += to / dist * Mathf.Min(dist, spd * dt);
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(to), dt * 10f);
            }
            else
            {
                Vector3 look = target.position - pos; look.y = 0f;
                if (look.sqrMagnitude > 0.01f) transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), dt * 4f);
            }
            var ground = GameBounds.GroundAt;
            float g = ground != null ? ground(pos.x, pos.z) : target.position.y;
            // Never below the owner's feet (decks, floors, seats above the terrain).
            g = Mathf.Max(g, target.position.y - 0.5f);
            pos.y = IsBird ? g + 1.6f + Mathf.Sin(Time.time * 2f) * 0.15f : g;
            transform.position = pos;
            Animate(dt);
        }

        void Animate(float dt)
        {
            if (rig == null) return;
            float t = Time.time;
            phase += dt * (moving ? 14f : 2f);
            for (int i = 0; i < rig.legs.Count; i++)
                rig.legs[i].localRotation = Quaternion.Euler(moving ? Mathf.Sin(phase + (i == 0 || i == 3 ? 0f : Mathf.PI)) * 35f : 0f, 0f, 0f);
            if (rig.tail != null) rig.tail.localRotation = Quaternion.Euler(0f, Mathf.Sin(t * (moving ? 10f : 5f)) * 20f, 0f);
            float flap = IsBird ? Mathf.Sin(t * 18f) * 40f : 0f;
            if (rig.wingL != null) rig.wingL.localRotation = Quaternion.Euler(0f, 0f, flap);
            if (rig.wingR != null) rig.wingR.localRotation = Quaternion.Euler(0f, 0f, -flap);
            if (rig.head != null) rig.head.localRotation = Quaternion.Euler(moving ? 0f : Mathf.Sin(t * 0.7f) * 6f, moving ? 0f : Mathf.Sin(t * 0.5f) * 18f, 0f);
        }
    }
}

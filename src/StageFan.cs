using UnityEngine;

namespace SelvaNex
{
    /// <summary>An elf of the stage's crowd: sways in place, jumps and waves its light stick while the show plays.</summary>
    public class StageFan : MonoBehaviour
    {
        public CharacterModel model;
        // phase offset, so the crowd does not move as one
        public float offset;

        void Update()
        {
            if (model == null) return;
            float t = Time.time + offset;
            var show = StageShow.I;
            if (show != null && show.Playing)
            {
                float jump = Mathf.Sin(show.BeatPhase * Mathf.PI);
                model.hips.localPosition = new Vector3(0, 0.8f + jump * 0.12f, 0);
                model.armR.localRotation = Quaternion.Euler(-160f + show.Pulse * 30f, 0, Mathf.Sin(t * 3f) * 25f);
                model.armL.localRotation = Quaternion.Euler(-20f * jump, 0, -8f);
            }
            else
            {
                float breathe = Mathf.Sin(t * 2f);
                model.hips.localPosition = new Vector3(0, 0.8f + breathe * 0.01f, 0);
                model.armR.localRotation = Quaternion.Euler(-breathe * 4f, 0, 4f);
                model.armL.localRotation = Quaternion.Euler(breathe * 4f, 0, -4f);
            }
        }
    }
}

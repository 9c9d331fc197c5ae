/*
 * Periodically sprays small ember bursts just above the object, alternating between the set color
 * and a pale yellow, and skips bursts when no main camera exists or it is beyond 45 units.
 */
using UnityEngine;

namespace SelvaNex
{
    public class EmberFx : MonoBehaviour
    {
        public Color color = new(1f, 0.6f, 0.2f);
        float t;
        void Update()
        {
            t -= Time.deltaTime;
            if (t > 0) return;
            // Each attempt, including skipped ones, schedules the next 0.18 to 0.35 seconds later.
            t = Random.Range(0.18f, 0.35f);
            var cam = Camera.main;
            if (cam == null || (cam.transform.position - transform.position).sqrMagnitude > 45 * 45) return;
            Fx.Burst(transform.position + Vector3.up * 0.3f, Random.value < 0.5f ? color : new Color(1f, 0.85f, 0.3f), 2, 1.4f, 0.07f, 0.9f, -3.0f, 1.2f);
        }
    }
}

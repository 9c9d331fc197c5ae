using UnityEngine;

namespace SelvaNex
{
    /// <summary>After a warp the body grows back from small to its size, with a slight overshoot.</summary>
    public class WarpPop : MonoBehaviour
    {
        Vector3 baseScale;
        float dur, t;
        bool running;

        public void Restart(float duration)
        {
            if (!running) baseScale = transform.localScale;
            dur = Mathf.Max(0.01f, duration);
            t = 0f;
            running = true;
            transform.localScale = baseScale * 0.2f;
        }

        void Update()
        {
            if (!running) return;
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / dur);
            // ease out with overshoot: passes 1 near the middle, settles at exactly 1
            float s = 1f + 2.7f * Mathf.Pow(k - 1f, 3f) + 1.7f * Mathf.Pow(k - 1f, 2f);
            transform.localScale = baseScale * Mathf.Lerp(0.2f, 1f, s);
            if (k >= 1f) { transform.localScale = baseScale; running = false; }
        }
    }
}

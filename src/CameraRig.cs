using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The main camera: follows a target from followDist away, at followPitch and followYaw
    /// degrees, looking at the point followHeight above it; shakes on request.
    /// </summary>
    public class CameraRig : MonoBehaviour
    {
        public static CameraRig I;

        public Transform follow;
        public float followDist = 18f, followHeight = 1f, followPitch = 50f, followYaw;
        /// <summary>Extra field of view in degrees (speed feel).</summary>
        public float fovBoost;
        public float baseFov = 50f;

        Camera cam;
        Vector3 focus;
        float dist;
        float shakeAmt, shakeUntil, shakeDur;

        void Awake()
        {
            I = this;
            gameObject.tag = "MainCamera";
            cam = GetComponent<Camera>();
            if (cam == null) cam = gameObject.AddComponent<Camera>();
            cam.fieldOfView = baseFov;
            cam.farClipPlane = 900f;
            dist = followDist;
        }

        void OnDestroy() { if (I == this) I = null; }

        /// <summary>Jumps straight to looking at target from distance d (which it keeps), without easing.</summary>
        public void SnapTo(Vector3 target, float d)
        {
            focus = target;
            dist = followDist = d;
            Place();
        }

        public void Shake(float amount, float dur)
        {
            // a stronger shake replaces a weaker one still running
            if (Time.unscaledTime < shakeUntil && amount < shakeAmt) return;
            shakeAmt = amount;
            shakeDur = Mathf.Max(0.01f, dur);
            shakeUntil = Time.unscaledTime + shakeDur;
        }

        void LateUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            if (follow != null)
                focus = Vector3.Lerp(focus, follow.position + Vector3.up * followHeight, 1f - Mathf.Exp(-dt * 10f));
            dist = Mathf.Lerp(dist, followDist, 1f - Mathf.Exp(-dt * 6f));
            Place();
            if (cam != null) cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, baseFov + fovBoost, 1f - Mathf.Exp(-dt * 4f));
        }

        void Place()
        {
            Quaternion rot = Quaternion.Euler(followPitch, followYaw, 0f);
            Vector3 pos = focus - rot * Vector3.forward * dist;
            float left = shakeUntil - Time.unscaledTime;
            if (left > 0f) pos += Random.insideUnitSphere * (shakeAmt * 0.4f * left / shakeDur);
            transform.position = pos;
            transform.rotation = rot;
        }
    }
}

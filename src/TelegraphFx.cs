using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The warning shape of a telegraph on the ground (circle, cone or line): it fills up over its
    /// time, then disappears.
    /// </summary>
    public class TelegraphFx : MonoBehaviour
    {
        public Telegraph.Shape shape;
        public float a, b, seconds, t;
        public Color color;
        Transform fill;

        public void Init(Telegraph.Shape s, Vector3 p, Vector3 dir, float a, float b, float seconds, Color c)
        {
            shape = s; this.a = a; this.b = b; this.seconds = seconds; color = c;
            p.y = Telegraph.Ground(p.x, p.z, p.y) + 0.05f;
            transform.position = p;
            var d = Combat.Flat(dir);
            transform.rotation = Quaternion.LookRotation(d.sqrMagnitude > 0.001f ? d.normalized : Vector3.forward);
            // Circles are a disc of radius a; cones reach a; lines run a long and 2b wide.
            Vector3 size = s == Telegraph.Shape.Line ? new Vector3(b * 2f, 0.02f, a)
                         : s == Telegraph.Shape.Cone ? new Vector3(a * Mathf.Sin(Mathf.Min(b, 180f) * 0.5f * Mathf.Deg2Rad) * 2f, 0.02f, a)
                         : new Vector3(a * 2f, 0.02f, a * 2f);
            Vector3 at = s == Telegraph.Shape.Circle ? Vector3.zero : new Vector3(0f, 0f, a * 0.5f);
            var outline = VoxelFactory.Cube(transform, at, size, new Color(c.r, c.g, c.b, 0.25f), true);
            outline.GetComponent<Renderer>().sharedMaterial = Telegraph.Mat;
            fill = VoxelFactory.Pivot(transform, at, "Fill");
            VoxelFactory.Cube(fill, Vector3.zero, size, c, true);
            fill.localScale = new Vector3(0f, 1f, 0f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / Mathf.Max(0.01f, seconds));
            if (fill != null) fill.localScale = new Vector3(k, 1f, k);
            if (t >= seconds) Destroy(gameObject);
        }
    }
}

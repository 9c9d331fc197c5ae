using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A townsfolk of the sky city: either sits on a seat (drinkers raise their mug now and then)
    /// or walks the city's path graph from node to node, pausing at times.
    /// </summary>
    public class Citizen : MonoBehaviour
    {
        public string citizenName;
        public CharacterModel model;
        public bool seated, drinker;
        public string[] lines;
        public float speed = 2f, sitHeight;
        // path graph of the walkers: node positions, neighbours of each node, the node reached last
        public List<Vector3> nodes;
        public List<int>[] edges;
        public int cur;

        int next = -1, prev = -1;
        float phase, pause;

        void Start()
        {
            phase = Random.value * 10f;
        }

        /// <summary>The neighbour of cur to walk to: never back to prev unless cur is a dead end; -1 if cur has none.</summary>
        public static int PickNext(List<int>[] edges, int cur, int prev, float roll)
        {
            if (edges == null || cur < 0 || cur >= edges.Length || edges[cur] == null || edges[cur].Count == 0) return -1;
            var e = edges[cur];
            int choices = e.Count;
            if (choices > 1 && e.Contains(prev)) choices--;
            int k = Mathf.Min(choices - 1, (int)(roll * choices));
            foreach (int n in e)
            {
                if (n == prev && e.Count > 1) continue;
                if (k-- == 0) return n;
            }
            return e[0];
        }

        /// <summary>Moves toward the next node; true while walking (false when there is no path or it pauses).</summary>
        public bool Walk(float dt)
        {
            if (nodes == null || edges == null || cur < 0 || cur >= nodes.Count) return false;
            if (pause > 0f) { pause -= dt; return false; }
            if (next < 0) next = PickNext(edges, cur, prev, Random.value);
            if (next < 0) return false;
            Vector3 to = nodes[next], p = transform.position;
            Vector3 d = to - p; d.y = 0f;
            float step = speed * dt;
            if (d.magnitude <= step)
            {
                transform.position = new Vector3(to.x, p.y, to.z);
                prev = cur; cur = next; next = -1;
                if (Random.value < 0.25f) pause = 1f + Random.value * 3f;
                return true;
            }
            transform.position = p + d.normalized * step;
            if (model != null)
                model.root.rotation = Quaternion.Slerp(model.root.rotation, Quaternion.LookRotation(d.normalized), dt * 6f);
            return true;
        }

        void Update()
        {
            if (model == null) return;
            phase += Time.deltaTime;
            if (seated)
            {
                // sitting pose: thighs forward, body lowered onto the seat
                model.hips.localPosition = new Vector3(0f, 0.45f + sitHeight, 0f);
                model.legL.localRotation = model.legR.localRotation = Quaternion.Euler(-85f, 0f, 0f);
                float lift = drinker ? Mathf.Max(0f, Mathf.Sin(phase * 0.7f)) : 0f;
                model.armR.localRotation = Quaternion.Euler(-30f - lift * 90f, 0f, 4f);
                model.armL.localRotation = Quaternion.Euler(-30f, 0f, -4f);
                model.torso.localRotation = Quaternion.Euler(2f + Mathf.Sin(phase * 2f), 0f, 0f);
                return;
            }
            bool moving = Walk(Time.deltaTime);
            float swing = moving ? Mathf.Sin(phase * speed * 4f) * 28f : 0f;
            model.legL.localRotation = Quaternion.Euler(swing, 0f, 0f);
            model.legR.localRotation = Quaternion.Euler(-swing, 0f, 0f);
            model.armL.localRotation = Quaternion.Euler(-swing * 0.7f, 0f, -4f);
            model.armR.localRotation = Quaternion.Euler(swing * 0.7f, 0f, 4f);
            model.hips.localPosition = new Vector3(0f, 0.8f + (moving ? Mathf.Abs(Mathf.Sin(phase * speed * 4f)) * 0.04f : 0f), 0f);
        }
    }
}

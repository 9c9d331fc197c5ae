using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Walks a route back and forth; an enemy within aggro range hands control to the fight brain
    /// until the fighter is pulled past leash from its route, when it goes back to walking it.
    /// </summary>
    public class PatrolBrain : IFighterBrain
    {
        readonly IFighterBrain fight;
        readonly Vector3[] route;
        readonly float aggro, leash;
        int next, step = 1;
        bool fighting;

        public PatrolBrain(IFighterBrain fight, Vector3[] route, float aggro, float leash)
        {
            this.fight = fight; this.route = route; this.aggro = aggro; this.leash = leash;
        }

        public FighterCommand Tick(Fighter f)
        {
            var pos = f.transform.position;
            float off = RouteDistance(pos);
            if (fighting && off > leash) fighting = false;
            else if (!fighting && off < leash * 0.5f)
            {
                var e = Combat.NearestEnemy(f, aggro);
                // Enemies that hit it are fought too, while they are fresh.
                if (e == null && f.lastAttacker != null && f.lastAttacker.IsAlive && Time.time - f.lastHurtTime < 6f) e = f.lastAttacker;
                fighting = e != null;
            }
            if (fighting)
            {
                var c = fight.Tick(f);
                if (fight is BotBrain b && b.target == null) fighting = false;
                return c;
            }

            var cmd = new FighterCommand();
            if (route == null || route.Length == 0) return cmd;
            var to = Combat.Flat(route[next] - pos);
            if (to.magnitude < 1f)
            {
                if (route.Length == 1) return cmd;
                if (next + step < 0 || next + step >= route.Length) step = -step;
                next += step;
                to = Combat.Flat(route[next] - pos);
            }
            // Patrols walk at half speed.
            cmd.move = to.normalized * 0.5f;
            return cmd;
        }

        float RouteDistance(Vector3 p)
        {
            float best = float.MaxValue;
            if (route == null) return 0f;
            foreach (var r in route) best = Mathf.Min(best, Combat.Flat(r - p).magnitude);
            return route.Length > 0 ? best : 0f;
        }
    }
}

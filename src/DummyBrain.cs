/*
 * Issues no commands each tick, and fully restores health once three seconds pass without being
 * hurt.
 */
using UnityEngine;
namespace SelvaNex
{
    public class DummyBrain : IFighterBrain
    {
        public FighterCommand Tick(Fighter f)
        {
            if (f.hp < f.maxHp && Time.time - f.lastHurtTime > 3f)
                f.hp = f.maxHp;
            return default;
        }
    }
}

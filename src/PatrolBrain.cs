using UnityEngine;

namespace SelvaNex
{
    public class PatrolBrain : IFighterBrain
    {
        public FighterCommand Tick(Fighter f) => default;
    }
}

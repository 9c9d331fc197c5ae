using UnityEngine;

namespace SelvaNex
{
    public partial class KeyboardBrain : IFighterBrain
    {
        public FighterCommand Tick(Fighter f) => default;
    }
}

using UnityEngine;

namespace SelvaNex
{
    public class BotBrain : IFighterBrain
    {
        public FighterCommand Tick(Fighter f) => default;
    }
}

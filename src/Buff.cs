namespace SelvaNex
{
    /// <summary>Kinds of timed buffs from food and shrines.</summary>
    public enum BuffKind { Xp, Damage, Defense, Move }

    /// <summary>A timed buff on the player: its kind, value (0.2 = +20%) and end time.</summary>
    public class Buff
    {
        public BuffKind kind;
        public float value, until;
    }
}

namespace SelvaNex
{
    /// <summary>A monster's basic attack; Spit is the ranged one (MonsterBrain keeps its distance).</summary>
    public enum MAttack
    {
        Bite,
        Slash,
        Smash,
        Spit
    }
}

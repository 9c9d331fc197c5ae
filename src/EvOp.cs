namespace SelvaNex
{
    /// <summary>Kinds of effect events that NetSync records, one byte each, followed by their arguments.</summary>
    public enum EvOp : byte
    {
        HitStop, SlowMo, Shake, Flash, SpeedLines, Banner, Text, Burst, Sparks, SlashArc, Ring, Pillar, Lightning,
        Afterimage, Shatter, Mote, Sound, Focus, Ripple, SpawnProj, SpawnRune, SpawnHole, Despawn, Card, Ground,
        Angel, Warp, Impact, Spell
    }
}

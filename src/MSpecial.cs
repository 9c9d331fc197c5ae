namespace SelvaNex
{
    /// <summary>A monster's special skills; None (the default) is no skill.</summary>
    public enum MSpecial
    {
        None,
        Leap,
        Charge,
        Volley,
        Slam,
        SporeRing,
        Breath,
        Strikes,
        Explode,
        Web,
        Mend,
        Burrow,
        Blink,
        Summon,
        Reap
    }
}

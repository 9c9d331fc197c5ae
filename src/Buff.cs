namespace SelvaNex
{
    public enum BuffKind { Xp }

    public class Buff
    {
    }
}

namespace SelvaNex
{
    /// <summary>Drives a fighter: fills a command each frame.</summary>
    public interface IFighterBrain
    {
        FighterCommand Tick(Fighter f);
    }
}

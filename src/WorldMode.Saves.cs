namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>O mundo salvo do personagem em jogo.</summary>
        WorldSave Save => WorldSave.Current;
    }
}

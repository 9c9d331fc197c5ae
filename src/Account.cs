namespace SelvaNex
{
    /// <summary>A conta do servidor de mundo com que o jogador entrou.</summary>
    public static class Account
    {
    }
}

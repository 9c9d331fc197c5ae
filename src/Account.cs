using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A conta do servidor de mundo com que o jogador entrou (o login é do WorldNet). Sem conta o
    /// jogo grava nas chaves locais; com conta, nas chaves com o sufixo dela.
    /// </summary>
    public static class Account
    {
        private const string LegacyKey = "Drazzyg.LegacyOwner";

        /// <summary>Nome da conta, vazio quando ninguém entrou.</summary>
        public static string Name { get; private set; } = "";

        public static bool LoggedIn => !string.IsNullOrEmpty(Name);

        /// <summary>Sufixo das chaves salvas desta conta ("" sem conta).</summary>
        public static string Suffix => LoggedIn ? "@" + Name.ToLowerInvariant() : "";

        /// <summary>O servidor aceitou o login desta conta: perfil e mundo passam a ser os dela.</summary>
        public static void SetOnline(string account)
        {
            Name = account ?? "";
            Profile.Unload();
            WorldSave.Unload();
        }

        /// <summary>
        /// Os dados locais de antes das contas (chaves sem sufixo) ficam com a primeira conta que
        /// os pedir; para as outras a resposta é não.
        /// </summary>
        public static bool ClaimLegacy()
        {
            if (!LoggedIn) return false;
            string me = Name.ToLowerInvariant();
            string owner = PlayerPrefs.GetString(LegacyKey, "");
            if (owner == "")
            {
                PlayerPrefs.SetString(LegacyKey, me);
                PlayerPrefs.Save();
                return true;
            }
            return owner == me;
        }
    }
}

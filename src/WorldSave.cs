using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// O mundo salvo de um personagem, um por slot (0 a 3), em JSON nas PlayerPrefs da conta
    /// (chave + Account.Suffix), no mesmo estilo do Profile.
    /// </summary>
    [Serializable]
    public class WorldSave
    {
        public string charName = "";
        public CharacterLook look = new CharacterLook();
        public int level = 1;
        public int xp;
        public int gold;
        public int potions = 3;
        public float playTime;
        public bool chosenStart;

        // Armas: a que está em mãos, o item equipado em cada uma (uid, 0 = nenhum) e a maestria.
        public int weapon;
        public int[] weaponEquip = new int[18];
        public int[] weaponLv = new int[18];
        public int[] weaponXp = new int[18];

        // Itens: a mochila, o armazém e os materiais (índices de Materials).
        public List<Item> items = new List<Item>();
        public int nextUid = 1;
        public List<Item> storage = new List<Item>();
        public int storageSize = 30;
        public int[] mats = new int[Materials.Names.Length];
        public int pickaxe;

        // Árvore de passivas.
        public int[] ranks = new int[18];
        public List<int> passives = new List<int>();

        // Ascensão (depois do nível 50).
        public int ascLevel, ascXp, ascPoints;
        public int[] ascSpent = new int[6];
        public int ascWeapons;              // bit por arma com a habilidade de Ascensão aprendida
        public int[] ascKeys = new int[18]; // por arma, a tecla escolhida em K para ela: 0 nenhuma, 1 Q, 2 E

        // Mundo: santuários (índice com ShrineBase), baús abertos, missão do Mestre Raiko.
        public bool[] shrines = new bool[128];
        public int lastShrine = -1;
        public List<int> chests = new List<int>();
        public int quest, questState, questProgress;
        public int kills, bossKills, giantKills;

        // Facções de Valhar.
        public int faction;                 // 0 nenhuma, 1..3
        public int honor, pvpKills;

        // Barcos e montaria.
        public bool hasBoat, hasGalleon;
        public int shipType;
        public float boatX, boatZ, boatYaw;
        public int mount = -1;
        // Mascote: o escolhido (-1 nenhum), acessório, nome dado e os comprados.
        public int pet = -1, petAcc;
        public string petName = "";
        public List<int> pets = new List<int>();

        // Espada voadora.
        public bool swordArt;
        public int swordModel, swordColor, swordGlowLv, swordAuraLv;

        // Social e moradia.
        public List<string> friends = new List<string>();
        public List<string> family = new List<string>();
        public string guildTag = "", guildName = "";
        public int guildColA, guildColB, guildEmblem;
        public List<PlotData> plots = new List<PlotData>();
        public int[] houseProjects = new int[3];

        private const string Key = "Drazzyg.World.v1.";
        private static WorldSave current;
        private static int slot;

        /// <summary>O slot do personagem em jogo; trocar de slot recarrega Current.</summary>
        public static int Slot
        {
            get { return slot; }
            set { if (value != slot) { slot = value; current = null; } }
        }

        public static WorldSave Current
        {
            get { if (current == null) current = Peek(slot) ?? Fix(new WorldSave()); return current; }
        }

        /// <summary>
        /// O JSON guardado do slot. Como no Profile: primeiro a chave da conta; a chave sem conta
        /// (personagem local de antes do login) só vale se ClaimLegacy deixar.
        /// </summary>
        static string Stored(int s)
        {
            string json = PlayerPrefs.GetString(Key + s + Account.Suffix, "");
            if (string.IsNullOrEmpty(json) && Account.LoggedIn && Account.ClaimLegacy())
                json = PlayerPrefs.GetString(Key + s, "");
            return json;
        }

        /// <summary>Lê um slot sem entrar nele; null se o slot nunca foi gravado ou não abre.</summary>
        public static WorldSave Peek(int s)
        {
            string json = Stored(s);
            if (string.IsNullOrEmpty(json)) return null;
            if (s == slot && current != null) return current;
            try { return Fix(JsonUtility.FromJson<WorldSave>(json)); }
            catch { return null; }
        }

        public static void Save()
        {
            // Como o Profile: grava na chave da conta e marca a conta para subir ao servidor.
            PlayerPrefs.SetString(Key + slot + Account.Suffix, JsonUtility.ToJson(Current));
            PlayerPrefs.Save();
            WorldNet.MarkDirty();
        }

        /// <summary>Apaga o personagem do slot (e, online, da conta no servidor).</summary>
        public static void Delete(int s)
        {
            PlayerPrefs.SetString(Key + s + Account.Suffix, "");
            if (Account.LoggedIn && Account.ClaimLegacy()) PlayerPrefs.SetString(Key + s, "");
            PlayerPrefs.Save();
            if (s == slot) current = null;
            if (WorldNet.I != null) WorldNet.I.SendDelete(s);
        }

        /// <summary>O slot em JSON (para o servidor guardar); null se está vazio.</summary>
        public static string ExportSlot(int s)
        {
            string json = Stored(s);
            if (string.IsNullOrEmpty(json)) return null;
            return s == slot && current != null ? JsonUtility.ToJson(current) : json;
        }

        /// <summary>Grava o JSON de um slot (vindo do servidor); o slot em jogo é recarregado.</summary>
        public static void ImportJson(int s, string json)
        {
            PlayerPrefs.SetString(Key + s + Account.Suffix, json);
            PlayerPrefs.Save();
            if (s == slot) current = null;
        }

        /// <summary>Esquece o mundo carregado (troca de conta): o próximo Current relê.</summary>
        public static void Unload() { current = null; }

        /// <summary>
        /// XP para ir deste nível ao próximo (o teto é 50). O nível 1 pede 72 e o nível 10, 1800.
        /// </summary>
        public static int XpToNext(int level) => 60 * level + 12 * level * level;

        // Saves antigos: listas que faltam e arrays mais curtos completados, valores mantidos.
        static WorldSave Fix(WorldSave w)
        {
            w.look ??= new CharacterLook();
            w.weaponEquip = Pad(w.weaponEquip, 18);
            w.weaponLv = Pad(w.weaponLv, 18);
            w.weaponXp = Pad(w.weaponXp, 18);
            w.mats = Pad(w.mats, Materials.Names.Length);
            w.ranks = Pad(w.ranks, 18);
            w.ascSpent = Pad(w.ascSpent, 6);
            w.ascKeys = Pad(w.ascKeys, 18);
            w.houseProjects = Pad(w.houseProjects, 3);
            if (w.shrines == null || w.shrines.Length < 128)
            {
                var s = new bool[128];
                if (w.shrines != null) Array.Copy(w.shrines, s, w.shrines.Length);
                w.shrines = s;
            }
            w.items ??= new List<Item>();
            w.storage ??= new List<Item>();
            w.passives ??= new List<int>();
            w.chests ??= new List<int>();
            w.friends ??= new List<string>();
            w.family ??= new List<string>();
            w.plots ??= new List<PlotData>();
            return w;
        }

        static int[] Pad(int[] a, int n)
        {
            if (a != null && a.Length >= n) return a;
            var b = new int[n];
            if (a != null) Array.Copy(a, b, a.Length);
            return b;
        }

        /// <summary>Põe o item na mochila, com um uid novo se ainda não tem.</summary>
        public void AddItem(Item it)
        {
            if (it.uid == 0) it.uid = nextUid++;
            items.Add(it);
        }

        /// <summary>A arma chegou ao nível máximo de maestria (AscMax, 30): pode aprender a Ascensão.</summary>
        public bool IsAscended(int w) => weaponLv[w] >= 30;

        /// <summary>Um ponto por nível depois do 1º e um por Raijorn derrotado, menos os gastos.</summary>
        public int PointsFree
        {
            get
            {
                int spent = passives.Count;
                foreach (int r in ranks) spent += r;
                return level - 1 + bossKills - spent;
            }
        }
    }
}

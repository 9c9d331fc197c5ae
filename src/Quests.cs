/*
 * Builds a fixed, ordered list of hunt quests when Quests is first initialised. Each quest names
 * its monster by display name, and Q resolves that name to an index in MonsterDefs.All. Each also
 * holds a kill count, XP and gold rewards, and an intro text and a completion text.
 */
namespace SelvaNex
{
    /// <summary>As missões do Mestre Raiko, em ordem: caçar um monstro até a contagem.</summary>
    public static class Quests
    {
        public class Quest
        {
            public string title, intro, done;
            /// <summary>
            /// target is an index into MonsterDefs.All, and count is the number of kills the quest
            /// asks for.
            /// </summary>
            public int target, count, xp, gold;
        }

        static Quest Q(string title, string monster, int count, int xp, int gold, string intro, string done)
        {
            // Matching is by exact name, and the first match wins. A name with no match gives -1,
            // so renaming a monster there leaves its quest with target -1.
            int id = MonsterDefs.All.FindIndex(d => d.name == monster);
            return new Quest { title = title, target = id, count = count, xp = xp, gold = gold, intro = intro, done = done };
        }

        /// <summary>
        /// Array order is the order in which the quests are given; the last entry asks for a single
        /// kill of the dragon.
        /// </summary>
        public static readonly Quest[] List =
        {
            Q("Gosma no Prado", "Slime Verde", 5, 120, 40, "Os slimes verdes estão comendo as plantações do prado. Derrote 5 deles.", "Bom trabalho! O prado agradece."),
            Q("Javalis Furiosos", "Javali", 5, 220, 60, "Javalis atacam quem passa pela estrada. Derrote 5.", "A estrada está segura de novo."),
            Q("Uivos na Floresta", "Lobo Sombrio", 6, 420, 90, "Lobos sombrios rondam a floresta. Derrote 6.", "Os uivos cessaram. Muito bem!"),
            Q("Acampamento Goblin", "Goblin", 6, 600, 120, "Goblins roubam os viajantes da floresta. Derrote 6.", "Os goblins vão pensar duas vezes."),
            Q("Ferrões do Deserto", "Escorpião", 6, 900, 160, "Escorpiões cercam o oásis do deserto. Derrote 6.", "O oásis é dos viajantes outra vez."),
            Q("Esporos do Pântano", "Cogumelo Venenoso", 6, 1200, 200, "Cogumelos venenosos espalham esporos no pântano. Derrote 6.", "O ar do pântano já está mais limpo."),
            Q("Fúria Gelada", "Yeti", 5, 1600, 260, "Yetis descem das montanhas geladas. Derrote 5.", "As montanhas estão calmas. Você está pronto para as ruínas."),
            Q("Cavaleiros do Trovão", "Cavaleiro do Trovão", 4, 2400, 400, "Os Cavaleiros do Trovão guardam as ruínas de Raijorn. Derrote 4.", "O caminho até Raijorn está aberto..."),
            Q("O Dragão do Trovão", "Raijorn, o Dragão do Trovão", 1, 6000, 1500, "Raijorn, o Dragão do Trovão, ameaça Drazyg. Junte amigos e derrote-o!", "Você derrotou Raijorn! Drazyg está em paz."),
        };
    }
}

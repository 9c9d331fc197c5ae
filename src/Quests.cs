namespace SelvaNex
{
    /// <summary>As missões do Mestre Raiko, em ordem.</summary>
    public static class Quests
    {
        public class Quest
        {
            public string title, intro, done;
            public int target, count, xp, gold;
        }
        public static Quest[] List = new Quest[0];
    }
}

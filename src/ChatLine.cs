using UnityEngine;

namespace SelvaNex
{
    /// <summary>Uma linha do chat: quem falou, o texto, a cor e quando chegou.</summary>
    public class ChatLine
    {
        public string name;
        public string text;
        public Color color;
        public float time;
    }
}

using System;

namespace SelvaNex
{
    /// <summary>The artist who plays on the sky city's stage: name, billing, look, song and what she says.</summary>
    public class StageArtist
    {
        public string name, title;
        public Func<CharacterLook> look;
        // extra props built on the model (instrument, bow...)
        public Action<CharacterModel> extras;
        public string[] lines;
        // name of the song (BardSong.Clip)
        public string song;
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The songs of the bards and the stage, and overlay tracks that fade in over the music
    /// (the duel song). The clips are silent placeholders made in code.
    /// </summary>
    public static class BardSong
    {
        const float Length = 8f, Rate = 22050f, FadeSpeed = 1.5f;
        static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
        static readonly Dictionary<string, AudioSource> overlays = new Dictionary<string, AudioSource>();
        static GameObject host;

        /// <summary>The (silent) clip of a song, made once per name.</summary>
        public static AudioClip Clip(string song)
        {
            if (!clips.TryGetValue(song ?? "", out var c) || c == null)
                clips[song ?? ""] = c = AudioClip.Create("song_" + song, (int)(Length * Rate), 1, (int)Rate, false);
            return c;
        }

        /// <summary>Fades the named overlay track in while on, out while off, up to vol times the music volume.</summary>
        public static void Overlay(string song, bool on, float vol)
        {
            if (!overlays.TryGetValue(song, out var src) || src == null)
            {
                if (!on) return;
                if (host == null) { host = new GameObject("BardSong"); Object.DontDestroyOnLoad(host); }
                src = host.AddComponent<AudioSource>();
                src.clip = Clip(song); src.loop = true; src.playOnAwake = false; src.volume = 0f;
                overlays[song] = src;
            }
            float target = on ? vol * Sfx.musicVolume : 0f;
            src.volume = Mathf.MoveTowards(src.volume, target, Time.unscaledDeltaTime * FadeSpeed);
            if (src.volume > 0f && !src.isPlaying) src.Play();
            else if (src.volume <= 0f && src.isPlaying) src.Stop();
        }
    }
}

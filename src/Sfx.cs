using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Sound effects and music. The clips are silent placeholders made in code; the volumes are
    /// kept in PlayerPrefs. Sounds played while NetSync records are shared as Sound events.
    /// </summary>
    public static class Sfx
    {
        public static float sfxVolume = 0.8f, musicVolume = 0.6f;
        /// <summary>The music track last asked for.</summary>
        public static Music Current { get; private set; }

        const int Voices = 12;
        static GameObject host;
        static AudioSource[] voices;
        static AudioSource music;
        static int nextVoice;
        static bool musicOn;
        static readonly Dictionary<Snd, AudioClip> clips = new Dictionary<Snd, AudioClip>();
        static readonly Dictionary<Music, AudioClip> tracks = new Dictionary<Music, AudioClip>();

        static void Ensure()
        {
            if (host != null) return;
            host = new GameObject("Sfx");
            Object.DontDestroyOnLoad(host);
            voices = new AudioSource[Voices];
            for (int i = 0; i < Voices; i++) { voices[i] = host.AddComponent<AudioSource>(); voices[i].playOnAwake = false; }
            music = host.AddComponent<AudioSource>();
            music.playOnAwake = false;
            music.loop = true;
            sfxVolume = PlayerPrefs.GetFloat("vol_sfx", sfxVolume);
            musicVolume = PlayerPrefs.GetFloat("vol_music", musicVolume);
        }

        /// <summary>Silent placeholder clip of one sound (0.25 s).</summary>
        public static AudioClip Clip(Snd s)
        {
            if (!clips.TryGetValue(s, out var c) || c == null)
                clips[s] = c = AudioClip.Create("snd_" + s, 5512, 1, 22050, false);
            return c;
        }

        /// <summary>Plays a sound at vol (times the effects volume) and pitch, the pitch varied at random by up to vary.</summary>
        public static void Play(Snd s, float vol = 1f, float pitch = 1f, float vary = 0f)
        {
            if (NetSync.Recording)
            {
                var w = NetSync.Ev(EvOp.Sound);
                w.Write((byte)s); w.Write(vol); w.Write(pitch); w.Write(vary);
            }
            Ensure();
            var v = voices[nextVoice];
            nextVoice = (nextVoice + 1) % Voices;
            v.clip = Clip(s);
            v.volume = Mathf.Clamp01(vol * sfxVolume);
            v.pitch = pitch * (1f + Random.Range(-vary, vary));
            v.Play();
        }

        /// <summary>Switches the looping music to a track; asking again for the one playing changes nothing.</summary>
        public static void PlayMusic(Music m)
        {
            Ensure();
            if (musicOn && m == Current) return;
            Current = m;
            musicOn = true;
            if (!tracks.TryGetValue(m, out var c) || c == null)
                tracks[m] = c = AudioClip.Create("music_" + m, 22050, 1, 22050, false);
            music.clip = c;
            music.volume = musicVolume;
            music.Play();
        }

        /// <summary>Applies the volumes to the music and keeps them in PlayerPrefs.</summary>
        public static void SaveVolumes()
        {
            Ensure();
            sfxVolume = Mathf.Clamp01(sfxVolume);
            musicVolume = Mathf.Clamp01(musicVolume);
            music.volume = musicVolume;
            PlayerPrefs.SetFloat("vol_sfx", sfxVolume);
            PlayerPrefs.SetFloat("vol_music", musicVolume);
            PlayerPrefs.Save();
        }
    }
}

/*
 * Holds the networking state and an event buffer. Each event is an opcode byte from Ev followed by
 * whatever payload the caller then writes through the returned writer, and TakeEvents hands the
 * batch off. Local opens a scope in which Recording is false, so replaying received events records
 * nothing new. QuitGuard lets a quit go ahead but starts a watchdog that kills the process if it
 * is still running two seconds later.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public static class NetSync
    {
        public static bool Online;
        public static bool IsHost;
        public static bool IsClient => Online && !IsHost;
        public static long LocalId;

        public static System.Func<long, IFighterBrain> MakeRemoteBrain;

        // Above zero while received events are applied, so the calls made then record no further events.
        static int suppress;

        public static bool WorldOn;
        public static int worldRec;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (Online &amp;&amp; IsHost) || (WorldOn
        /// &amp;&amp; worldRec &gt; 0), and either case is blocked while suppress is above zero.
        /// </summary>
        public static bool Recording => (Online && IsHost || (WorldOn && worldRec > 0)) && suppress == 0;

        /// <summary>
        /// No length prefix is written, so events follow one another in the stream with no
        /// separator.
        /// </summary>
        public static BinaryWriter Ev(EvOp op)
        {
            writer.Write((byte)op);
            return writer;
        }
        public static byte[] TakeEvents()
        {
            // An empty buffer gives null, not an empty array.
            if (stream.Length == 0) return null;
            var b = stream.ToArray(); stream.SetLength(0);
            return b;
        }
        public static void ClearEvents() { stream.SetLength(0); }

        static readonly MemoryStream stream = new MemoryStream();
        static readonly BinaryWriter writer = new BinaryWriter(stream);

        public struct Scope : System.IDisposable { public void Dispose() { suppress--; } }

        static int nextId;

        /// <summary>
        /// Pre-increment means the first id is 1; Reset does not restart the count.
        /// </summary>
        public static int NewId() { return ++nextId; }
        /// <summary>
        /// Meant for a using block: the returned Scope decrements the counter on Dispose, so scopes
        /// can nest.
        /// </summary>
        public static Scope Local() { suppress++; return new Scope(); }

        public static void Reset()
        {
            // WorldOn, worldRec and nextId keep their values.
            Online = false; IsHost = false; LocalId = 0; suppress = 0; ClearEvents();
        }

        // The index that names a fighter in events.
        public static int FighterIndex(Transform t)
        {
            var mm = MatchManager.I;
            // Gives -1 when there is no match manager, the argument is null or no fighter matches.
            if (mm == null || t == null) return -1;
            for (int i = 0; i < mm.fighters.Count; i++)
                if (mm.fighters[i] != null && mm.fighters[i].transform == t) return i;
            return -1;
        }
        public static int FighterIndex(CharacterModel m)
        {
            var mm = MatchManager.I;
            if (mm == null || m == null) return -1;
            for (int i = 0; i < mm.fighters.Count; i++)
                if (mm.fighters[i] != null && mm.fighters[i].model == m) return i;
            return -1;
        }
    }

    public class NetPlayerInfo
    {
        public long id;
        public string name;
        public CharacterLook look;
        public int weapon;
        public int team;
        public bool aura;
        public bool golden;
    }

    public static class QuitGuard
    {
        static bool armed;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Register()
        {
            armed = false;
            // Removing before adding leaves a single handler if Register runs again.
            Application.wantsToQuit -= OnWantsToQuit;
            Application.wantsToQuit += OnWantsToQuit;
        }

        static bool OnWantsToQuit() { Arm(); return true; }

        static void Arm()
        {
            // The flag makes sure only the first call starts a watchdog thread.
            if (armed) return;
            armed = true;
            // As a background thread it does not itself keep the process alive.
            var t = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(2000); System.Diagnostics.Process.GetCurrentProcess().Kill(); }) { IsBackground = true };
            t.Start();
        }

        public static void Quit() { Arm(); Application.Quit(); }
    }
}

/*
 * Handles death and revival, the return crystal, a boss bar and the quest tracker. On death
 * StartTomb builds a voxel tomb. While dead and online, UpdateTombs rebroadcasts it every 5
 * seconds. A living player holding F near someone else's tomb for ReviveHold seconds relays
 * SRevive to its owner and removes the tomb locally. UpdateMemento is a small state machine on
 * mementoT: -1 means idle and 0 or more means channelling. It ends by travelling to the last
 * shrine or the sky, and DrawMemento shows its cooldown and progress.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Túmulo com anjo (reviver online), Cristal Memento (B), barra do chefe, missão
        // ------------------------------------------------------------------

        const float ReviveHold = 3f;
        /// <summary>
        /// Compared with Time.time. It starts at 0, so the crystal is ready at once.
        /// </summary>
        float mementoReadyAt;

        /// <summary>Where the player fell: a tomb with a guardian angel. Online an ally may revive there.</summary>
        void StartTomb()
        {
            if (player == null) return;
            Vector3 p = player.transform.position;
            myTomb = BuildTomb(p, Save.charName);
            // Revival is possible only online while in a party, and only then does the wait timer
            // start.
            canBeRevived = WorldNet.Online && partyIds.Count > 0;
            if (canBeRevived) deadTimer = ReviveWait;
            // Zero makes the next UpdateTombs broadcast the tomb at once.
            tombResend = 0f;
        }

        Tomb BuildTomb(Vector3 p, string name)
        {
            // Parented to root without keeping world position, so the position is set explicitly
            // afterwards.
            var t = new Tomb { pos = p, name = name, go = new GameObject("Tomb") };
            t.go.transform.SetParent(root, false);
            t.go.transform.position = p;
            VoxelFactory.Cube(t.go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(0.7f, 1f, 0.25f), C("b8b4c0"), false);
            VoxelFactory.Cube(t.go.transform, new Vector3(0f, 0.1f, 0.4f), new Vector3(1f, 0.2f, 1.2f), C("6a5a48"), false);
            // Angel and wings are pivots so that TombAngel can move them.
            var angel = VoxelFactory.Pivot(t.go.transform, new Vector3(0f, 2f, 0f), "Angel");
            VoxelFactory.Cube(angel, Vector3.zero, new Vector3(0.3f, 0.5f, 0.2f), Color.white, true);
            var wl = VoxelFactory.Pivot(angel, new Vector3(-0.15f, 0.1f, 0f), "WingL");
            VoxelFactory.Cube(wl, new Vector3(-0.25f, 0f, 0f), new Vector3(0.5f, 0.3f, 0.05f), Color.white, true);
            var wr = VoxelFactory.Pivot(angel, new Vector3(0.15f, 0.1f, 0f), "WingR");
            VoxelFactory.Cube(wr, new Vector3(0.25f, 0f, 0f), new Vector3(0.5f, 0.3f, 0.05f), Color.white, true);
            var ta = t.go.AddComponent<TombAngel>();
            ta.angel = angel; ta.wingL = wl; ta.wingR = wr;
            return t;
        }

        /// <summary>
        /// While dead online the tomb is re-announced; an ally standing at another's tomb for
        /// ReviveHold seconds sends the revive.
        /// </summary>
        void UpdateTombs()
        {
            // Once the player is alive again, their own tomb is removed.
            if (myTomb != null && !dead)
            {
                if (myTomb.go != null) Destroy(myTomb.go);
                myTomb = null;
            }
            if (myTomb != null && WorldNet.Online)
            {
                tombResend -= Time.deltaTime;
                if (tombResend <= 0f)
                {
                    tombResend = 5f;
                    var ms = new System.IO.MemoryStream();
                    var w = new System.IO.BinaryWriter(ms);
                    // Broadcast layout: kind byte, x, y, z, then the name, with an empty string
                    // for null.
                    w.Write(BTomb); w.Write(myTomb.pos.x); w.Write(myTomb.pos.y); w.Write(myTomb.pos.z); w.Write(myTomb.name ?? "");
                    WorldNet.I.SendBroadcast(ms.ToArray());
                }
            }
            // Any reason the player cannot act resets the hold progress.
            if (player == null || dead || !player.IsAlive) { reviveT = 0f; revivingId = 0; return; }
            uint near = 0;
            foreach (var kv in tombs)
                if (kv.Value.go != null && Combat.Flat(kv.Value.pos - player.transform.position).magnitude < 2.5f) { near = kv.Key; break; }
            if (near == 0 || !InputUtil.KeyHeld(KeyCode.F)) { reviveT = 0f; revivingId = 0; return; }
            // Switching to a different tomb restarts the hold from zero.
            if (revivingId != near) { revivingId = near; reviveT = 0f; }
            reviveT += Time.deltaTime;
            if (reviveT < ReviveHold) return;
            // The payload is just the SRevive byte, relayed to the tomb owner's id. Offline, the
            // tomb is still removed locally.
            if (WorldNet.Online) WorldNet.I.SendRelay(near, new[] { SRevive });
            Fx.Pillar(tombs[near].pos, Color.white, 12f, 1.4f, 1f);
            Sfx.Play(Snd.Blink, 0.8f, 1.2f);
            if (tombs[near].go != null) Destroy(tombs[near].go);
            tombs.Remove(near);
            reviveT = 0f; revivingId = 0;
        }

        // ---------------- Cristal Memento ----------------
        /// <summary>B: a MementoCast-second channel back to the last shrine; a hit breaks it.</summary>
        void UpdateMemento(float dt)
        {
            // Dying or a missing player cancels the channel.
            if (player == null || !player.IsAlive) { mementoT = -1f; return; }
            if (mementoT < 0f)
            {
                if (InputLocked || chatOpen || !InputUtil.KeyDown(KeyCode.B)) return;
                if (inDungeon || inRaid || duelWith != 0) { Toast("Cristal Memento", "não funciona aqui", C("ff8a5c")); return; }
                // The countdown is rounded up; 2.1 seconds left shows as 3.
                if (Time.time < mementoReadyAt) { Toast("Cristal Memento", "recarregando: " + Mathf.CeilToInt(mementoReadyAt - Time.time) + " s", C("ff8a5c")); return; }
                // The hp snapshot is what later detects a hit during the channel.
                mementoT = 0f; mementoHp = player.hp; mementoFx = 0f;
                Sfx.Play(Snd.UltCharge, 0.5f, 1.3f);
                return;
            }
            // Losing more than 0.5 hp or giving movement input breaks the channel. For example,
            // from 100 hp a drop to 99.4 breaks it and a drop to 99.6 does not.
            if (player.hp < mementoHp - 0.5f || InputUtil.WASD().sqrMagnitude > 0.05f)
            {
                mementoT = -1f;
                Fx.Text("Interrompido", player.transform.position + Vector3.up * 2.6f, Color.white, 0.9f, 1f);
                return;
            }
            mementoT += dt;
            mementoFx -= dt;
            if (mementoFx <= 0f)
            {
                // One mote every 0.15 seconds while channelling.
                mementoFx = 0.15f;
                Fx.Mote(player.transform.position + Random.insideUnitSphere * 0.8f, Vector3.up * 2f, Color.white, Gui.Electric, 0.1f, 0.8f, 0f);
            }
            if (mementoT < MementoCast) return;
            mementoT = -1f;
            // The cooldown starts only when a channel completes, not when it is broken.
            mementoReadyAt = Time.time + MementoCooldown;
            // lastShrine is offset by ShrineBase. If the result is out of range, or the player is
            // in the sky, the channel ends in GoSky instead.
            int sp = Save.lastShrine - gen.ShrineBase;
            if (sp >= 0 && sp < gen.shrines.Length && !inSky) TravelTo(gen.shrines[sp] + new Vector3(0f, 0.6f, -3.5f));
            else GoSky(true);
        }

        void DrawMemento()
        {
            Rect r = new Rect(Gui.W / 2f + 300f, Gui.H - 92f, 52f, 52f);
            Gui.GlassInset(r, 12);
            // The crystal is drawn grey while cooling down.
            Gui.RoundRect(new Rect(r.x + 12, r.y + 8, 28, 36), Time.time < mementoReadyAt ? new Color(0.4f, 0.5f, 0.6f) : Gui.Electric, 6);
            if (Time.time < mementoReadyAt) Gui.Text(r, Mathf.CeilToInt(mementoReadyAt - Time.time).ToString(), 15, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.KeyCap(new Rect(r.x - 4, r.yMax - 16, 20, 20), "B");
            if (mementoT < 0f) return;
            Rect bar = new Rect(Gui.W / 2f - 160f, Gui.H * 0.62f, 320f, 14f);
            Gui.Text(new Rect(bar.x, bar.y - 26f, bar.width, 24f), "Cristal Memento", 16, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.Bar(bar, mementoT / MementoCast, Gui.Electric, new Color(1, 1, 1, 0.12f));
        }

        // ---------------- HUD ----------------
        /// <summary>Top bar with the engaged boss's life (the dungeon boss, a region boss or the dragon).</summary>
        void DrawBossBar()
        {
            // A dungeon boss takes precedence over the engaged region boss.
            Fighter b = inDungeon && dungeonBoss != null ? dungeonBoss : bossEngaged ? boss : null;
            if (b == null || !b.IsAlive || b.monsterDef == null) { bossChipOf = null; return; }
            // The chip is reset for a new boss so it does not slide from the previous boss's
            // value.
            if (bossChipOf != b) { bossChipOf = b; bossChip = b.HpFrac; }
            // The white chip trails the real bar at 0.25 of full life per unscaled second. A drop
            // from full to half takes 2 seconds to catch up.
            bossChip = Mathf.MoveTowards(bossChip, b.HpFrac, Time.unscaledDeltaTime * 0.25f);
            Rect r = new Rect(Gui.W / 2f - 320f, 70f, 640f, 18f);
            Gui.Text(new Rect(r.x, r.y - 30f, r.width, 28f), b.monsterDef.name + "  •  Nv " + b.level, 20, b.monsterDef.fx, TextAnchor.MiddleCenter, 2);
            Gui.Bar(r, bossChip, new Color(1f, 1f, 1f, 0.6f), new Color(0f, 0f, 0f, 0.5f));
            Gui.Bar(r, b.HpFrac, new Color(0.9f, 0.2f, 0.25f), Color.clear);
        }

        /// <summary>The active quest of Mestre Raiko in the corner.</summary>
        void DrawQuest()
        {
            var qs = Quests.List;
            // Hidden for quest states 0 and 3, for an index past the list, and in the sky. State 2
            // shows the completion text instead of progress.
            if (Save.questState == 0 || Save.questState == 3 || Save.quest >= qs.Length || inSky) return;
            var q = qs[Save.quest];
            Rect r = new Rect(Gui.W - 340f, 300f, 320f, 64f);
            Gui.GlassPanel(r, 12);
            Gui.TextFit(new Rect(r.x + 14, r.y + 8, r.width - 28, 24), q.title, 17, Gui.Accent, TextAnchor.UpperLeft, 1);
            string s = Save.questState == 2 ? "Concluída! Volte ao Mestre Raiko" : MonsterDefs.Get(q.target).name + "  " + Save.questProgress + "/" + q.count;
            Gui.TextFit(new Rect(r.x + 14, r.y + 34, r.width - 28, 22), s, 14, Color.white, TextAnchor.UpperLeft, 1);
        }
    }
}

/*
 * Runs a local arena match as one component on a new "Arena" object: Begin builds the floor and
 * walls, spawns two teams of fighters with their brains, and starts round one. Each frame, until a
 * reward exists, Update first credits lost health to the last attacker, then checks whether one
 * team is wiped out, scores the round and waits out a pause before restarting or finishing. The
 * lists fighters, results, lastHp and spawns are filled together in Spawn and share indices, so
 * one index finds a fighter's result, last-seen health and spawn point. Once reward is set, OnGUI
 * shows the results panel until "Voltar" destroys the object and calls onExit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>The running arena match: its fighters, while one is on.</summary>
    public class MatchManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points to this instance, so
        /// destroying an older match cannot unset a newer one.
        /// </summary>
        public static MatchManager I;
        public MatchConfig config;
        public readonly List<Fighter> fighters = new List<Fighter>();
        /// <summary>Per fighter (same index): damage dealt and kills, for the results.</summary>
        public readonly List<FighterResult> results = new List<FighterResult>();
        /// <summary>
        /// Raised by each StartRound, so it reads 1 in the first round and also counts replays of
        /// drawn rounds.
        /// </summary>
        public int round;
        /// <summary>
        /// Round wins by team index, 0 for team 1 and 1 for team 2; the match ends when either
        /// reaches config.roundsToWin.
        /// </summary>
        public readonly int[] score = new int[2];
        /// <summary>The local player's reward, set when the match is over.</summary>
        public MatchReward reward;
        /// <summary>Called after "Voltar" on the results, once the match is gone.</summary>
        public System.Action onExit;

        const float RoundPause = 2.5f;
        static readonly Color[] TeamColors = { new Color(0.3f, 0.6f, 1f), new Color(1f, 0.35f, 0.3f) };
        /// <summary>
        /// Each fighter's health at the previous Tally, clamped at zero, so the drop since then can
        /// be measured.
        /// </summary>
        readonly List<float> lastHp = new List<float>();
        readonly List<Vector3> spawns = new List<Vector3>();
        /// <summary>
        /// Seconds left in the between-round pause; while positive, Update skips the alive check.
        /// </summary>
        float pause;
        /// <summary>
        /// Team index that won the last round; -1 for a draw or while a round is still being
        /// fought.
        /// </summary>
        int roundWinner = -1;
        /// <summary>
        /// Team 1's first slot, the keyboard player whose result Finish and DrawResults read.
        /// </summary>
        Fighter player;

        void Awake() { I = this; }
        void OnDestroy()
        {
            if (I == this) I = null;
            // The camera is released only if it still follows this match's player, so a camera
            // already given another target is left alone.
            if (CameraRig.I != null && player != null && CameraRig.I.follow == player.transform) CameraRig.I.follow = null;
            NetSync.Reset();
        }

        /// <summary>Builds the arena and its fighters and starts the first round.</summary>
        public static MatchManager Begin(MatchConfig config, System.Action onExit)
        {
            var mm = new GameObject("Arena").AddComponent<MatchManager>();
            mm.config = config; mm.onExit = onExit;
            // The order matters: Spawn reads config, and StartRound teleports fighters to the
            // spawns list that Spawn fills.
            mm.BuildArena();
            mm.Spawn();
            mm.StartRound();
            Sfx.PlayMusic(Music.Arena);
            return mm;
        }

        /// <summary>A flat floor inside GameBounds.Half, walled on its four sides.</summary>
        void BuildArena()
        {
            float h = GameBounds.Half;
            // The floor's top sits at y = 0 (a 1-high slab centred at -0.5); the walls are 1 unit
            // longer than the floor so the corners close, e.g. Half 20 gives a 40 x 40 floor and
            // 41-long walls.
            VoxelFactory.Cube(transform, new Vector3(0f, -0.5f, 0f), new Vector3(h * 2f, 1f, h * 2f), new Color(0.35f, 0.33f, 0.3f), collider: true, name: "Floor");
            var walls = VoxelFactory.Pivot(transform, Vector3.zero, "Walls");
            walls.gameObject.AddComponent<ArenaWall>();
            var wc = new Color(0.25f, 0.23f, 0.22f);
            VoxelFactory.Cube(walls, new Vector3(0f, 1.5f, h), new Vector3(h * 2f + 1f, 3f, 1f), wc, collider: true);
            VoxelFactory.Cube(walls, new Vector3(0f, 1.5f, -h), new Vector3(h * 2f + 1f, 3f, 1f), wc, collider: true);
            VoxelFactory.Cube(walls, new Vector3(h, 1.5f, 0f), new Vector3(1f, 3f, h * 2f + 1f), wc, collider: true);
            VoxelFactory.Cube(walls, new Vector3(-h, 1.5f, 0f), new Vector3(1f, 3f, h * 2f + 1f), wc, collider: true);
        }

        /// <summary>
        /// Teams 1 and 2 of TeamSize each, facing across the floor. The player leads team 1 with
        /// the keyboard; a second local player leads team 2 with p2Weapon and the keyboard's second
        /// set of keys.
        /// </summary>
        void Spawn()
        {
            var prof = Profile.Current;
            for (int t = 0; t < 2; t++)
                for (int s = 0; s < config.TeamSize; s++)
                {
                    // Only slot 0 of each team can be human, and team 2's only when config.HasP2;
                    // every other slot gets a bot with a random weapon.
                    bool p1 = t == 0 && s == 0, p2 = t == 1 && s == 0 && config.HasP2;
                    int weapon = p1 ? config.p1Weapon : p2 ? config.p2Weapon : Random.Range(0, WeaponRegistry.Names.Length);
                    string name = p1 ? WorldMode.MyName : p2 ? "Jogador 2" : "Bot " + (fighters.Count + 1);
                    IFighterBrain brain = p1 || p2 ? new KeyboardBrain { second = p2 } : new BotBrain(config.botDifficulty);
                    var go = new GameObject(name);
                    go.transform.SetParent(transform, false);
                    var f = go.AddComponent<Fighter>();
                    f.Init(name, t + 1, TeamColors[t], p1 ? prof.look : null, weapon, brain, false, p1);
                    fighters.Add(f);
                    lastHp.Add(f.hp);
                    // Team 1 stands at x = -0.4 Half, team 2 at +0.4 Half, and slots are spread 4
                    // apart along z around 0: TeamSize 2 gives z = -2 and +2.
                    spawns.Add(new Vector3(t == 0 ? -GameBounds.Half * 0.4f : GameBounds.Half * 0.4f, 0f, (s - (config.TeamSize - 1) * 0.5f) * 4f));
                    results.Add(new FighterResult
                    {
                        name = name, team = t + 1, human = p1 || p2, humanIndex = p1 ? 0 : p2 ? 1 : -1, weaponId = f.weaponId
                    });
                    if (p1) player = f;
                }
            if (CameraRig.I != null) CameraRig.I.follow = player.transform;
        }

        /// <summary>Everyone back at their spawn with full health.</summary>
        void StartRound()
        {
            round++;
            roundWinner = -1;
            for (int i = 0; i < fighters.Count; i++)
            {
                var f = fighters[i];
                // Clearing lastAttacker keeps a hit from the last round from being credited for
                // losses in the new one.
                f.hp = f.maxHp; f.lastAttacker = null; f.stunTimer = 0f;
                f.Teleport(spawns[i]);
                // Each side faces the other: a spawn at negative x faces +x.
                f.facing = spawns[i].x < 0f ? Vector3.right : Vector3.left;
                // Without this, the next Tally would measure loss from last round's health (often
                // 0) and miss the first damage taken.
                lastHp[i] = f.hp;
            }
        }

        void Update()
        {
            if (reward != null) return;
            // Tally runs during the pause too, so damage dealt after the round is decided still
            // counts.
            Tally();
            if (pause > 0f)
            {
                if ((pause -= Time.deltaTime) > 0f) return;
                // A draw keeps roundWinner at -1 and always replays; e.g. with roundsToWin 2, the
                // pause after a team's second win ends in Finish.
                if (roundWinner >= 0 && score[roundWinner] >= config.roundsToWin) Finish();
                else StartRound();
                return;
            }
            bool alive1 = false, alive2 = false;
            foreach (var f in fighters)
            {
                if (!f.IsAlive) continue;
                if (f.team == 1) alive1 = true; else alive2 = true;
            }
            // The round goes on while each team still has a live fighter.
            if (alive1 && alive2) return;
            // Both teams down at once is a draw: the round is played again.
            roundWinner = alive1 ? 0 : alive2 ? 1 : -1;
            if (roundWinner >= 0) score[roundWinner]++;
            pause = RoundPause;
        }

        /// <summary>Health lost since last frame is credited to the last attacker, a death as a kill.</summary>
        void Tally()
        {
            for (int i = 0; i < fighters.Count; i++)
            {
                var f = fighters[i];
                // Health is clamped at zero, so overkill is not credited: lastHp 50 and hp -10
                // give a loss of 50.
                float lost = lastHp[i] - Mathf.Max(0f, f.hp);
                // IndexOf gives -1 for an attacker that is not one of this match's fighters, and
                // then nothing is credited.
                int attacker = f.lastAttacker != null ? fighters.IndexOf(f.lastAttacker) : -1;
                if (attacker >= 0 && lost > 0f)
                {
                    results[attacker].damage += lost;
                    // A kill counts only on the frame health goes from above zero to dead, so one
                    // death is credited once.
                    if (lastHp[i] > 0f && !f.IsAlive) results[attacker].kills++;
                }
                lastHp[i] = Mathf.Max(0f, f.hp);
            }
        }

        /// <summary>The match is won: the player's result is awarded to the profile.</summary>
        void Finish()
        {
            // Finish runs only after a decided round, so roundWinner is the match winner here.
            var me = results[fighters.IndexOf(player)];
            reward = Profile.Current.Award(roundWinner == me.team - 1, me.damage, me.kills, me.weaponId);
        }

        void Leave()
        {
            // Destroying the object leads to OnDestroy, which clears I, the camera follow and
            // NetSync.
            var back = onExit;
            Destroy(gameObject);
            back?.Invoke();
        }

        void OnGUI()
        {
            Gui.Begin();
            if (reward != null) { DrawResults(); return; }
            Gui.Text(new Rect(0, 16, Gui.W, 30), "Rodada " + round, 22, Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(0, 48, Gui.W, 44), score[0] + "  x  " + score[1], 36, Gui.Accent, TextAnchor.MiddleCenter, 3);
            // Per-team row counters stack names and bars 52 pixels apart: team 1 on the left edge,
            // team 2 on the right.
            int[] row = new int[2];
            foreach (var f in fighters)
            {
                int t = f.team - 1;
                var r = new Rect(t == 0 ? 24 : Gui.W - 304, 20 + row[t]++ * 52, 280, 20);
                Gui.Text(r, f.displayName + " (" + WeaponRegistry.Names[f.weaponId] + ")", 16, Color.white);
                Gui.Bar(new Rect(r.x, r.y + 24, r.width, 16), f.HpFrac, TeamColors[t], new Color(0f, 0f, 0f, 0.6f));
            }
            // The round's outcome is shown only during the pause between rounds.
            if (pause > 0f)
            {
                // two humans on the keyboard: the winning side's leader is named
                string msg = roundWinner < 0 ? "Empate!" : config.HasP2 ? Winner + " venceu a rodada!"
                    : roundWinner == player.team - 1 ? "Sua equipe venceu a rodada!" : "Sua equipe perdeu a rodada!";
                Gui.Text(new Rect(0, Gui.H / 2f - 40, Gui.W, 80), msg, 44, Color.white, TextAnchor.MiddleCenter, 3);
            }
        }

        /// <summary>
        /// Used only once roundWinner is 0 or 1; the first fighter of that team in Spawn order is
        /// slot 0, the human leader when HasP2.
        /// </summary>
        string Winner => fighters.Find(f => f.team - 1 == roundWinner).displayName;

        void DrawResults()
        {
            var prof = Profile.Current;
            var me = results[fighters.IndexOf(player)];
            var p = new Rect(Gui.W / 2f - 280, Gui.H / 2f - 270, 560, 540);
            Gui.GlassPanel(p, 18);
            float x = p.x + 40, w = p.width - 80, y = p.y + 30;
            // With two local humans the title names the winner in the accent colour; otherwise it
            // shows victory or defeat.
            Gui.Text(new Rect(x, y, w, 60), config.HasP2 ? Winner.ToUpperInvariant() + " VENCEU" : reward.won ? "VITÓRIA" : "DERROTA", 48, reward.won || config.HasP2 ? Gui.Accent : Gui.Danger, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(x, y + 70, w, 30), "Placar " + score[0] + " x " + score[1] + "   Dano " + Mathf.RoundToInt(me.damage) + "   Abates " + me.kills, 18, Color.white, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(x, y + 120, w, 36), "+" + reward.xp + " XP", 30, Gui.Electric, TextAnchor.MiddleCenter, 2);
            string lvl = "Nível " + reward.newLevel + (reward.newLevel > reward.oldLevel ? "  -  Subiu de nível!" : "");
            Gui.Text(new Rect(x, y + 166, w, 30), lvl, 20, Color.white, TextAnchor.MiddleCenter);
            // The XP bar fills as the profile's current xp over what its level needs.
            Gui.Bar(new Rect(x, y + 200, w, 14), (float)prof.xp / Profile.XpForLevel(prof.level), Gui.Electric, new Color(0f, 0f, 0f, 0.6f));
            string mastery = "Maestria de " + WeaponRegistry.Names[me.weaponId] + ": nível " + reward.newMastery
                             + (reward.newMastery > reward.oldMastery ? "  -  Subiu!" : "");
            Gui.Text(new Rect(x, y + 240, w, 30), mastery, 20, Color.white, TextAnchor.MiddleCenter);
            float mp = prof.MasteryProgress(me.weaponId);
            Gui.Bar(new Rect(x, y + 274, w, 18), mp, Gui.Accent, new Color(0f, 0f, 0f, 0.6f));
            Gui.Text(new Rect(x, y + 296, w, 24), Mathf.RoundToInt(mp * 100f) + "%", 16, Gui.GlassSub, TextAnchor.MiddleCenter);
            if (Gui.Button(new Rect(x, p.yMax - 90, w, 56), "Voltar", Gui.PanelLight, 22)) Leave();
        }
    }
}

/*
 * Runs the sky colosseum. The arena master's dialog starts either a duel against one gladiator or
 * a paid bet on two gladiators fighting each other. OnColosseumDeath settles the result once, and
 * UpdateColosseum handles forfeits, crowd sounds and the delayed cleanup. coloMode, coloEndTimer,
 * gladiators and the bet fields are shared state: a negative coloEndTimer means the fight is
 * running, and zero or above means a result awaits removal. The player-versus-player duels below
 * mark a ring on the ground and forfeit on distance.
 */
using UnityEngine;

namespace SelvaNex
{
    // The sky colosseum (a duel against a gladiator, or a bet on a fight between two) and the
    // players' duels.
    public partial class WorldMode
    {
        /// <summary>
        /// The arena states for coloMode. Gladiators use team 40 (red) and 41 (blue), and the bet
        /// settlement relies on these teams.
        /// </summary>
        const int ColoNone = 0, ColoDuel = 1, ColoShow = 2;
        const int GladiatorTeam = 40;
        static readonly string[] GladiatorNames = { "Kaelen", "Brisa", "Thorvald", "Yara", "Doran", "Selene", "Ragnar", "Ilsa" };
        static readonly string[] DifficultyNames = { "Fácil", "Médio", "Difícil" };

        /// <summary>Gold a won arena duel of a difficulty pays (0..2).</summary>
        public static int ColoPrize(int difficulty) { return 150 * (difficulty + 1) * (difficulty + 1); }

        /// <summary>The arena master by the gate, who sets up duels and takes bets.</summary>
        void BuildColosseumLife()
        {
            // The NPC stands offset from the gate and opens the arena dialog when used.
            MakeNpc("Mestre Cassius", "Arena do Coliseu", ColoGate + new Vector3(4.5f, 0f, -1.5f),
                new CharacterLook { outfitStyle = 4, eyeStyle = 1, hairStyle = 3,
                    hairO = C("3a2a20"), outfitO = C("c0453c"), accentO = C("d9b75a"), accessory = 0 },
                OpenColosseumDialog);
        }

        void OpenColosseumDialog()
        {
            var d = new Dialog { title = "Mestre Cassius  -  Coliseu", color = C("c0453c") };
            // Only one arena fight runs at a time; the dialog refuses while coloMode is set.
            if (coloMode != ColoNone)
            {
                d.text = "Já tem luta na arena! Espere o fim.";
                d.Add("Fechar", Close);
                dialog = d;
                return;
            }
            d.text = "Bem-vindo ao Coliseu de Himmelstor! Enfrente um gladiador (ninguém morre de verdade: quem cai acorda no portão)" +
                     " ou aposte 100 de ouro numa luta entre dois campeões.";
            for (int i = 0; i < 3; i++)
            {
                // k is copied per iteration so each button's lambda keeps its own difficulty.
                int k = i;
                // Labels show the prizes from ColoPrize: 150, 600 and 1350 gold for the three
                // difficulties.
                d.Add("Duelo " + DifficultyNames[k] + "  (prêmio " + ColoPrize(k) + " ouro)", () => { dialog = null; StartColoDuel(k); });
            }
            d.Add("Apostar 100 no campeão Vermelho", () => StartColoShow(0, 100));
            d.Add("Apostar 100 no campeão Azul", () => StartColoShow(1, 100));
            d.Add("Fechar", Close);
            dialog = d;
        }

        Fighter SpawnGladiator(Vector3 at, int team, Color col, int skill)
        {
            var go = new GameObject("Gladiador");
            // The gladiator is parented under skyRoot keeping its world position, faces the arena
            // centre, and joins both fighters and gladiators so UpdateColosseum can remove it from
            // each.
            go.transform.SetParent(skyRoot, true);
            go.transform.position = at;
            var f = go.AddComponent<Fighter>();
            var look = RandomElfLook(srng);
            look.outfitO = col * 0.8f; look.accentO = col;
            // The name is drawn from GladiatorNames with srng, so two champions can share a name.
            f.Init(GladiatorNames[srng.Next(GladiatorNames.Length)], team, col, look, srng.Next(18), new BotBrain(skill));
            f.facing = Combat.Flat(ColoCenter - at).normalized;
            fighters.Add(f);
            gladiators.Add(f);
            return f;
        }

        void StartColoDuel(int difficulty)
        {
            if (player == null) return;
            // A coloEndTimer of -1 marks the fight as running.
            coloMode = ColoDuel; duelDifficulty = difficulty; coloEndTimer = -1f;
            player.Teleport(ColoCenter + new Vector3(0f, 0.2f, -8f));
            player.facing = Vector3.forward;
            // Skill is difficulty+1, and health scales by 0.7, 1.0 or 1.3. Difícil, for example,
            // gives 1.3 times the base maxHp, refilled to full.
            var g = SpawnGladiator(ColoCenter + new Vector3(0f, 0.2f, 8f), GladiatorTeam, C("c0453c"), difficulty + 1);
            g.maxHp *= 0.7f + 0.3f * difficulty; g.hp = g.maxHp;
            ((BotBrain)g.brain).target = player;
            Sfx.Play(Snd.Gong, 0.9f);
            Fx.Banner("DUELO NA ARENA", g.displayName + "  -  " + DifficultyNames[difficulty], C("c0453c"), 2.4f);
        }

        void StartColoShow(int team, int bet)
        {
            // Gold is checked and taken up front; when the bet is refused, the dialog stays open.
            if (Save.gold < bet) { Toast("Ouro insuficiente", "a aposta é de " + bet + " ouro", Gui.Danger); return; }
            dialog = null;
            Save.gold -= bet;
            coloMode = ColoShow; betTeam = team; betAmount = bet; coloEndTimer = -1f;
            // Both champions get skill 2 and target each other; the player takes no part in the
            // fight.
            var red = SpawnGladiator(ColoCenter + new Vector3(-7f, 0.2f, 0f), GladiatorTeam, C("c0453c"), 2);
            var blue = SpawnGladiator(ColoCenter + new Vector3(7f, 0.2f, 0f), GladiatorTeam + 1, C("3d6fb5"), 2);
            ((BotBrain)red.brain).target = blue;
            ((BotBrain)blue.brain).target = red;
            Sfx.Play(Snd.Gong, 0.9f);
            Fx.Banner("LUTA DE CAMPEÕES", "sua aposta: " + bet + " ouro no " + (team == 0 ? "Vermelho" : "Azul"), Gui.Accent, 2.4f);
        }

        /// <summary>A death in the arena: ends the fight and settles it. True when the death belongs to the arena (no rewards, no mourning).</summary>
        bool OnColosseumDeath(Fighter victim, Fighter killer)
        {
            // Once a result is pending, further deaths settle nothing. The return value still
            // tells the caller whether the victim was a gladiator.
            if (coloMode == ColoNone || coloEndTimer >= 0f) return gladiators.Contains(victim);
            // A player death in a duel is a loss. duelLost is set and no prize is paid.
            if (victim == player && coloMode == ColoDuel)
            {
                duelLost = true;
                coloEndTimer = 3f;
                Fx.Banner("DERROTA", "o público aplaude a coragem", C("c0453c"), 2.4f);
                return true;
            }
            // Deaths of anyone else are left to the caller.
            if (!gladiators.Contains(victim)) return false;
            // From here on the victim is a gladiator, so the fight ends three seconds later.
            coloEndTimer = 3f;
            Sfx.Play(Snd.Cheer, 1f, 1f, 0.06f);
            if (coloMode == ColoDuel)
            {
                int prize = ColoPrize(duelDifficulty);
                Save.gold += prize;
                Sfx.Play(Snd.Victory, 0.8f);
                Fx.Banner("VITÓRIA NA ARENA!", "+" + prize + " ouro", Gui.Accent, 2.6f);
            }
            else
            {
                // The loser's team decides the winner: red (team 40) falling means blue (1) won,
                // and the reverse.
                int winner = victim.team == GladiatorTeam ? 1 : 0;
                if (winner == betTeam)
                {
                    // A winning bet pays back twice the stake, which was taken when betting: 100
                    // in, 200 out, net +100.
                    Save.gold += betAmount * 2;
                    Sfx.Play(Snd.Coin, 0.9f);
                    Fx.Banner("APOSTA GANHA!", "+" + betAmount * 2 + " ouro", Gui.Accent, 2.6f);
                }
                else Fx.Banner("APOSTA PERDIDA", "o campeão " + (winner == 0 ? "Vermelho" : "Azul") + " venceu", Gui.Danger, 2.4f);
            }
            // Gold changes from either branch are persisted here.
            WorldSave.Save();
            return true;
        }

        /// <summary>Runs the fight: a player who leaves the sand forfeits; after the result the arena is cleared; the crowd cheers now and then.</summary>
        void UpdateColosseum()
        {
            if (coloMode == ColoNone) return;
            // Forfeit applies only to a duel still running. Leaving the sand by more than
            // ColoArena+1 horizontally, or leaving the sky, sets a short 0.5 s end with no prize.
            if (coloMode == ColoDuel && coloEndTimer < 0f && player != null && player.IsAlive
                && (Combat.Flat(player.transform.position - ColoCenter).magnitude > ColoArena + 1f || !inSky))
            {
                coloEndTimer = 0.5f;
                Fx.Banner("DUELO ABANDONADO", "você saiu da arena", Gui.Danger, 2f);
            }
            crowdTimer -= Time.deltaTime;
            if (crowdTimer <= 0f)
            {
                // The crowd cheers every 3 to 7 s, audible only within 45 units of the centre.
                // Comparing squared distance avoids a square root.
                crowdTimer = Random.Range(3f, 7f);
                if (player != null && (player.transform.position - ColoCenter).sqrMagnitude < 45f * 45f)
                    Sfx.Play(Snd.Cheer, 0.35f, Random.Range(0.9f, 1.1f), 0.05f);
            }
            if (coloEndTimer < 0f) return;
            coloEndTimer -= Time.deltaTime;
            // When the end timer reaches zero, the gladiators are removed from fighters and
            // destroyed, and all arena state returns to idle.
            if (coloEndTimer > 0f) return;
            foreach (var g in gladiators)
                if (g != null) { fighters.Remove(g); Destroy(g.gameObject); }
            gladiators.Clear();
            coloMode = ColoNone; betTeam = -1; betAmount = 0; coloEndTimer = -1f;
        }

        /// <summary>The fighters' health bars across the top while an arena fight runs.</summary>
        void DrawColosseumHud()
        {
            if (coloMode == ColoNone || !inSky) return;
            float w = 620f, x = (Gui.W - w) / 2f, y = 120f;
            Gui.Box(new Rect(x, y, w, 78), new Color(0.07f, 0.04f, 0.06f, 0.85f), C("c0453c"));
            Gui.Text(new Rect(x, y + 6, w, 24), coloMode == ColoDuel ? "DUELO NA ARENA  -  " + DifficultyNames[duelDifficulty]
                : "LUTA DE CAMPEÕES  -  aposta " + betAmount + " no " + (betTeam == 0 ? "Vermelho" : "Azul"), 18, Color.white, TextAnchor.MiddleCenter);
            // In a duel the left bar is the player and the right the gladiator. In a show the left
            // is gladiators[0] (red) and the right gladiators[1] (blue), in spawn order.
            Fighter a = coloMode == ColoDuel ? player : gladiators.Count > 0 ? gladiators[0] : null;
            Fighter b = coloMode == ColoDuel ? (gladiators.Count > 0 ? gladiators[0] : null) : gladiators.Count > 1 ? gladiators[1] : null;
            for (int i = 0; i < 2; i++)
            {
                var f = i == 0 ? a : b;
                var bar = new Rect(x + 20 + i * (w / 2f), y + 40, w / 2f - 40, 22);
                Gui.Rect(bar, new Color(0, 0, 0, 0.6f));
                // A missing fighter, or one whose maxHp is zero or less, draws an empty bar.
                // Otherwise the fill is hp/maxHp clamped to 0..1.
                float k = f != null && f.maxHp > 0f ? Mathf.Clamp01(f.hp / f.maxHp) : 0f;
                Gui.Rect(new Rect(bar.x, bar.y, bar.width * k, bar.height), i == 0 ? C("c0453c") : C("3d6fb5"));
                if (f != null) Gui.Text(bar, f.displayName, 14, Color.white, TextAnchor.MiddleCenter);
            }
        }

        // ---------------------------------------------------------------- player duels
        /// <summary>a and b are the player and the remote player it duels.</summary>
        bool InDuelWith(Fighter a, Fighter b)
        {
            if (duelWith == 0 || a == null || b == null || player == null) return false;
            // Argument order does not matter. Whichever one is the local player, the other must be
            // a remote player whose netId equals duelWith.
            Fighter other = a == player ? b : b == player ? a : null;
            return other != null && other.remotePlayer && other.netId == duelWith;
        }

        /// <summary>Gives up the duel: the other side is told it won; a dead player respawns at the colosseum gate.</summary>
        void LoseDuel()
        {
            if (duelWith == 0) return;
            // The id is copied before duelWith is cleared, so the message and the name lookups
            // still have it.
            uint other = duelWith;
            WorldNet.I?.SendRelay(other, Payload(SDuelEnd, w => w.Write(MyName)));
            duelWith = 0;
            // duelLost is set only when the player is dead or gone; a living player who forfeits
            // leaves it unchanged.
            if (player == null || !player.IsAlive) duelLost = true;
            if (duelMark != null) { Destroy(duelMark.gameObject); duelMark = null; }
            Fx.Banner("DERROTA", "você perdeu o duelo contra " + NameIn(other), PkCol, 2.4f);
            AddChat("Duelo", "Você perdeu o duelo contra " + NameIn(other) + ".", PkCol);
        }

        /// <summary>While a duel runs: a ring marks its ground; going too far forfeits it; it ends if the other player leaves.</summary>
        void UpdateDuel()
        {
            // The duel song is updated every frame, whether or not a duel runs.
            UpdateDuelSong();
            if (duelWith == 0 || player == null) return;
            // If the opponent's puppet is gone, the duel ends without a relay or a loss.
            if (RemoteFighter(duelWith) == null)
            {
                duelWith = 0;
                if (duelMark != null) { Destroy(duelMark.gameObject); duelMark = null; }
                AddChat("Duelo", "O duelo terminou: o adversário saiu.", PkCol);
                return;
            }
            // The ring is built once per duel: 32 thin cubes, 11.25 degrees apart, on a circle of
            // DuelRadius around duelCenter.
            if (duelMark == null)
            {
                duelMark = VoxelFactory.Pivot(root, duelCenter + Vector3.up * 0.05f, "Duelo");
                for (int i = 0; i < 32; i++)
                {
                    float a = i / 32f * Mathf.PI * 2f;
                    VoxelFactory.Cube(duelMark, new Vector3(Mathf.Cos(a) * DuelRadius, 0f, Mathf.Sin(a) * DuelRadius),
                        new Vector3(0.5f, 0.08f, 0.5f), PkCol, true, false, false, "v");
                }
            }
            // Forfeit comes at more than 6 units past the ring, 20 from the centre horizontally. A
            // 1 s grace from duelStart is allowed first.
            if (Combat.Flat(player.transform.position - duelCenter).magnitude > DuelRadius + 6f && Time.time - duelStart > 1f)
                LoseDuel();
        }

        const float DuelRadius = 14f;
    }
}

/*
 * Holds every weapon's ability kit and the monsters' attacks as static Skill data built through
 * the S factory. Kits is indexed by weapon id, and each row has five entries: basic, skill 1,
 * skill 2, ultimate and ascension. Weapon id, and each row has five entries: basic, skill 1, skill
 * 2, ultimate and ascension. WeaponRegistry.Sample copies a row's references into a new weapon.
 * Ascension clamps the id and reads entry 4 of that row. ForMonster builds a four-slot kit from a
 * MonsterDef, with fresh Skill objects on every call, and only the monster specials get a windup.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The abilities of the 18 weapons (basic, two skills, ultimate and the ascension skill) and
    /// the monsters' attacks, as data that Fighter carries out by kind.
    /// </summary>
    public static class WeaponKit
    {
        /// <summary>
        /// The kit tables decide what each kind's numbers mean. For Heal and Buff entries, dmg
        /// holds small fractions such as 0.3 rather than hit points. One Blink entry, Salto para
        /// Trás, has a negative range of -6.
        /// </summary>
        public enum Kind : byte { Slash, Spin, Dash, Shot, Volley, Slam, Beam, Heal, Buff, Rune, Hole, Blink, Strikes }

        /// <summary>
        /// Skill is a mutable class, and Weapon.Sample puts the same instances from Kits into every
        /// weapon of that id. Changing a field on one of them at run time therefore changes it for
        /// all weapons of that id.
        /// </summary>
        public class Skill
        {
            public string name, desc;
            public Kind kind;
            /// <summary>
            /// No call to S sets kb or windup. So every skill from S keeps kb 6 and windup 0,
            /// except monster specials, whose windup Special sets afterwards.
            /// </summary>
            public float dmg, cd, range, width, stun, kb = 6f, windup;
            /// <summary>
            /// Count defaults to 1. The tables raise it only for Volley and Strikes entries: for
            /// example 3 for Rajada, 6 for Bombardeio and 5 for a monster's Rajada.
            /// </summary>
            public int count = 1;
            /// <summary>
            /// S derives heavy from damage alone, as dmg &gt;= 30. Investida at 20 is light and
            /// Lâmina Celeste at 70 is heavy. Heal and Buff entries, with fractions below 1, are
            /// never heavy. A monster's heaviness follows its def damage times the special's
            /// multiplier.
            /// </summary>
            public bool heavy;
            /// <summary>
            /// S defaults stat to Damage, so every non-Buff skill also carries Damage here. In the
            /// tables, only Buff entries pass another stat such as Haste or Cdr.
            /// </summary>
            public Fighter.BuffStat stat;
        }

        /// <summary>
        /// Stun and count come after desc as positional optionals. This is why the Buff entries
        /// pass "0, 1" before their stat: those values only fill stun and count so the stat
        /// argument can be reached.
        /// </summary>
        static Skill S(string name, Kind k, float dmg, float cd, float range, float width, string desc,
            float stun = 0f, int count = 1, Fighter.BuffStat stat = Fighter.BuffStat.Damage)
            => new Skill { name = name, kind = k, dmg = dmg, cd = cd, range = range, width = width, desc = desc,
                           stun = stun, count = count, stat = stat, heavy = dmg >= 30f };

        // Per weapon: basic attack, skill 1, skill 2, ultimate, ascension skill.
        internal static readonly Skill[][] Kits =
        {
            new[] { S("Corte", Kind.Slash, 12, 0.45f, 2.6f, 70, "Golpe em arco à frente."),
                    S("Investida", Kind.Dash, 20, 5, 6, 1.2f, "Avança cortando tudo no caminho."),
                    S("Redemoinho", Kind.Spin, 22, 7, 3.2f, 0, "Gira a lâmina e atinge todos ao redor."),
                    S("Lâmina Celeste", Kind.Beam, 70, 0, 12, 1.6f, "Uma onda de corte que atravessa a linha inteira.", 0.6f),
                    S("Corte do Horizonte", Kind.Slash, 45, 12, 4.5f, 120, "Um arco amplo e pesado.", 0.4f) },
            new[] { S("Talho Largo", Kind.Slash, 13, 0.45f, 2.8f, 65, "Corte veloz da lâmina larga."),
                    S("Corte Relâmpago", Kind.Dash, 22, 5, 7, 1, "Atravessa o inimigo num piscar."),
                    S("Postura", Kind.Buff, 0.3f, 10, 6, 0, "Aumenta a velocidade de ataque.", 0, 1, Fighter.BuffStat.Haste),
                    S("Lua Crescente", Kind.Slash, 80, 0, 6, 160, "Um corte imenso em meia-lua.", 0.6f),
                    S("Corte Fantasma", Kind.Blink, 40, 12, 8, 0, "Reaparece atrás do alvo cortando.") },
            new[] { S("Martelada", Kind.Slash, 16, 0.7f, 2.5f, 60, "Golpe esmagador.", 0.15f),
                    S("Terremoto", Kind.Spin, 22, 7, 4, 0, "Golpeia o chão ao redor.", 0.7f),
                    S("Salto Esmagador", Kind.Slam, 26, 8, 7, 2.6f, "Salta e esmaga a área.", 0.5f),
                    S("Martelo do Trovão", Kind.Strikes, 60, 0, 10, 3, "Raios caem ao redor.", 1f, 5),
                    S("Onda de Choque", Kind.Beam, 40, 12, 10, 2, "Uma onda rasga o chão.", 0.8f) },
            new[] { S("Estocada", Kind.Beam, 12, 0.5f, 3.6f, 0.6f, "Perfura em linha reta."),
                    S("Salto da Lança", Kind.Slam, 24, 6, 7, 2.4f, "Salta e crava a lança no chão.", 0.5f),
                    S("Varredura", Kind.Slash, 18, 5, 3.8f, 100, "Varre a frente com a haste."),
                    S("Lança do Dragão", Kind.Beam, 75, 0, 14, 1.4f, "Arremesso que perfura a linha inteira.", 0.8f),
                    S("Chuva de Lanças", Kind.Strikes, 30, 12, 9, 2, "Lanças caem sobre os inimigos.", 0.3f, 4) },
            new[] { S("Machadada", Kind.Slash, 15, 0.65f, 2.6f, 75, "Golpe pesado em arco."),
                    S("Fúria", Kind.Buff, 0.35f, 10, 6, 0, "Aumenta o dano por alguns segundos.", 0, 1, Fighter.BuffStat.Damage),
                    S("Arremesso", Kind.Shot, 20, 6, 12, 0.5f, "Arremessa um machado giratório."),
                    S("Ira do Berserker", Kind.Spin, 80, 0, 4.5f, 0, "Gira furioso, destruindo tudo ao redor.", 0.6f),
                    S("Racha-Terra", Kind.Slam, 45, 12, 5, 3, "Salta e racha o chão.", 0.6f) },
            new[] { S("Golpe de Claymore", Kind.Slash, 14, 0.6f, 3.4f, 60, "Golpe pesado de longo alcance."),
                    S("Investida Pesada", Kind.Dash, 22, 6, 8, 1.4f, "Avança com a claymore.", 0.4f),
                    S("Giro", Kind.Spin, 20, 7, 3.8f, 0, "Gira a lâmina ao redor."),
                    S("Carga Real", Kind.Beam, 75, 0, 14, 2, "Avança como uma cavalaria.", 0.8f),
                    S("Estandarte", Kind.Buff, 0.25f, 14, 8, 0, "O grupo causa mais dano.", 0, 1, Fighter.BuffStat.Damage) },
            new[] { S("Escudada", Kind.Slash, 11, 0.55f, 2.2f, 70, "Golpe com o escudo.", 0.2f),
                    S("Muralha", Kind.Buff, 0.4f, 10, 6, 0, "Aumenta muito a defesa.", 0, 1, Fighter.BuffStat.Defense),
                    S("Carga", Kind.Dash, 18, 6, 6, 1.4f, "Avança empurrando.", 0.6f),
                    S("Égide", Kind.Heal, 0.6f, 0, 10, 0, "Cura e protege todo o grupo."),
                    S("Martelo da Fé", Kind.Slam, 40, 12, 6, 3, "Salta e pune a área.", 0.7f) },
            new[] { S("Tiro", Kind.Shot, 13, 0.7f, 18, 0.3f, "Disparo pesado da manopla."),
                    S("Rajada", Kind.Volley, 11, 5, 16, 0.3f, "Três tiros.", 0, 3),
                    S("Armadilha", Kind.Rune, 24, 8, 3, 2.5f, "Planta uma armadilha explosiva.", 0.8f),
                    S("Bombardeio", Kind.Strikes, 50, 0, 16, 2.6f, "Projéteis explosivos caem na área.", 0.5f, 6),
                    S("Tiro Certeiro", Kind.Beam, 50, 10, 20, 0.6f, "Um tiro que atravessa tudo.") },
            new[] { S("Flecha", Kind.Shot, 10, 0.5f, 16, 0.3f, "Disparo à distância."),
                    S("Leque de Flechas", Kind.Volley, 12, 5, 14, 0.3f, "Cinco flechas em leque.", 0, 5),
                    S("Salto para Trás", Kind.Blink, 10, 6, -6, 0, "Recua num salto e dispara."),
                    S("Chuva de Estrelas", Kind.Strikes, 40, 0, 14, 2.6f, "Flechas caem do céu sobre os inimigos.", 0.5f, 6),
                    S("Flecha Perfurante", Kind.Beam, 45, 10, 18, 0.8f, "Atravessa todos na linha.") },
            new[] { S("Punhalada", Kind.Slash, 8, 0.3f, 2.2f, 60, "Golpes rápidos."),
                    S("Passo Sombrio", Kind.Blink, 18, 5, 7, 0, "Some e reaparece atacando."),
                    S("Adagas Voadoras", Kind.Volley, 9, 5, 12, 0.25f, "Três adagas em leque.", 0, 3),
                    S("Mil Cortes", Kind.Spin, 70, 0, 3.5f, 0, "Uma tempestade de cortes.", 0.5f),
                    S("Veneno", Kind.Buff, 0.3f, 12, 6, 0, "Aumenta o crítico.", 0, 1, Fighter.BuffStat.Crit) },
            new[] { S("Bola de Fogo", Kind.Shot, 11, 0.6f, 15, 0.4f, "Projétil mágico."),
                    S("Anel de Gelo", Kind.Spin, 16, 7, 4, 0, "Congela quem estiver perto.", 1f),
                    S("Meteoro", Kind.Slam, 28, 8, 10, 2.8f, "Um meteoro cai no ponto mirado.", 0.4f),
                    S("Tempestade Arcana", Kind.Strikes, 55, 0, 14, 2.6f, "Raios arcanos por toda parte.", 0.6f, 7),
                    S("Raio Arcano", Kind.Beam, 45, 10, 16, 1, "Um raio que atravessa a linha.") },
            new[] { S("Ceifada", Kind.Slash, 14, 0.6f, 3, 90, "Golpe largo de foice."),
                    S("Colheita", Kind.Spin, 20, 6, 3.6f, 0, "Gira a foice ao redor."),
                    S("Gancho", Kind.Dash, 18, 6, 6, 1.2f, "Avança com a lâmina."),
                    S("Ceifa das Almas", Kind.Hole, 60, 0, 8, 4, "Abre um vórtice que puxa as almas."),
                    S("Dreno", Kind.Buff, 0.2f, 12, 6, 0, "Roubo de vida por alguns segundos.", 0, 1, Fighter.BuffStat.Lifesteal) },
            new[] { S("Soco", Kind.Slash, 9, 0.3f, 2, 60, "Socos rápidos."),
                    S("Palma", Kind.Beam, 18, 5, 5, 1.2f, "Empurra com uma onda de chi.", 0.3f),
                    S("Chute Giratório", Kind.Spin, 18, 6, 3, 0, "Chute em círculo."),
                    S("Punho do Dragão", Kind.Dash, 75, 0, 9, 1.6f, "Avança como um dragão.", 0.8f),
                    S("Meditação", Kind.Heal, 0.25f, 14, 6, 0, "Recupera vida.") },
            new[] { S("Luz", Kind.Shot, 9, 0.6f, 14, 0.4f, "Projétil de luz."),
                    S("Cura", Kind.Heal, 0.3f, 8, 8, 0, "Cura você e aliados próximos."),
                    S("Bênção", Kind.Buff, 0.3f, 12, 8, 0, "Aumenta a defesa do grupo.", 0, 1, Fighter.BuffStat.Defense),
                    S("Julgamento", Kind.Strikes, 55, 0, 12, 3, "Pilares de luz sobre os inimigos.", 0.6f, 5),
                    S("Santuário", Kind.Heal, 0.5f, 20, 10, 0, "Uma grande cura em área.") },
            new[] { S("Chicotada", Kind.Beam, 11, 0.5f, 4.2f, 0.6f, "Alcança longe."),
                    S("Laço", Kind.Beam, 12, 6, 6, 0.8f, "Prende o inimigo.", 1f),
                    S("Estalo", Kind.Slash, 18, 5, 4, 120, "Estalo amplo."),
                    S("Tempestade de Chicotes", Kind.Spin, 70, 0, 5, 0, "Golpes em todas as direções.", 0.5f),
                    S("Domar", Kind.Buff, 0.3f, 12, 6, 0, "Aumenta o movimento.", 0, 1, Fighter.BuffStat.Move) },
            new[] { S("Leque", Kind.Slash, 9, 0.35f, 2.6f, 90, "Golpes de leque."),
                    S("Vendaval", Kind.Beam, 16, 5, 8, 1.6f, "Uma rajada de vento.", 0.2f),
                    S("Dança", Kind.Buff, 0.3f, 10, 8, 0, "O grupo se move mais rápido.", 0, 1, Fighter.BuffStat.Move),
                    S("Furacão", Kind.Hole, 55, 0, 9, 4.5f, "Um furacão que puxa os inimigos."),
                    S("Pétalas", Kind.Volley, 14, 10, 12, 0.3f, "Sete pétalas cortantes.", 0, 7) },
            new[] { S("Runa", Kind.Shot, 10, 0.55f, 14, 0.35f, "Projétil rúnico."),
                    S("Mina Rúnica", Kind.Rune, 26, 6, 3, 2.5f, "Planta uma runa que explode.", 0.6f),
                    S("Selo", Kind.Spin, 16, 7, 3.6f, 0, "Um selo que prende os inimigos.", 1.2f),
                    S("Círculo Rúnico", Kind.Strikes, 55, 0, 12, 2.6f, "Runas explodem sobre os inimigos.", 0.6f, 6),
                    S("Runa da Sorte", Kind.Buff, 0.3f, 14, 8, 0, "Aumenta o crítico do grupo.", 0, 1, Fighter.BuffStat.Crit) },
            new[] { S("Orbe", Kind.Shot, 11, 0.6f, 14, 0.45f, "Projétil do vazio."),
                    S("Fenda", Kind.Blink, 14, 6, 8, 0, "Atravessa o vazio."),
                    S("Esfera Sombria", Kind.Volley, 12, 6, 12, 0.4f, "Três orbes em leque.", 0, 3),
                    S("Buraco Negro", Kind.Hole, 65, 0, 10, 5, "Um buraco negro devora a área."),
                    S("Eco do Vazio", Kind.Buff, 0.3f, 14, 6, 0, "Recarga mais rápida.", 0, 1, Fighter.BuffStat.Cdr) },
        };

        /// <summary>The skill a weapon learns at ascension.</summary>
        public static Skill Ascension(int w) => Kits[Mathf.Clamp(w, 0, Kits.Length - 1)][4];

        /// <summary>A monster's kit from its def: basic attack and its two specials.</summary>
        public static Skill[] ForMonster(MonsterDef d)
        {
            // Picks the basic attack by the def's MAttack, and any value not listed falls back to
            // a bite. Melee reach is multiplied by the def's scale, while Spit keeps the raw
            // range. For example, range 2 with scale 1.5 gives a 3-unit claw. Cd is 0 for all of
            // these, so no basic here has a cooldown of its own.
            var basic = d.basic switch
            {
                MAttack.Spit => S("Cuspe", Kind.Shot, d.dmg, 0, d.range, 0.35f, ""),
                MAttack.Smash => S("Pancada", Kind.Slash, d.dmg, 0, d.range * d.scale, 80, "", 0.2f),
                MAttack.Slash => S("Garra", Kind.Slash, d.dmg, 0, d.range * d.scale, 70, ""),
                _ => S("Mordida", Kind.Slash, d.dmg, 0, d.range * d.scale, 55, ""),
            };
            // The kit has four slots: basic, special, special 2, and null where a weapon's
            // ultimate would be. Either special may also be null when Special does not know its
            // MSpecial. Weapon.AbilityNames turns such null slots into empty names.
            return new[] { basic, Special(d, d.special, d.specialCd), Special(d, d.special2, d.special2Cd), null };
        }

        /// <summary>
        /// Turns one MSpecial into a Skill whose numbers scale from the def's damage and, for
        /// body-sized areas, its scale. The cd passed in becomes the skill's cooldown unchanged.
        /// </summary>
        static Skill Special(MonsterDef d, MSpecial s, float cd)
        {
            // Some specials, such as Pisão and Ceifa, multiply their range by sc, and Salto
            // multiplies its width by it. With dmg 10 and scale 2, Pisão deals 16 over a 5.6
            // range.
            float sc = d.scale, dm = d.dmg;
            // Several specials share one skill: Volley and Summon both give a five-shot Rajada,
            // and Burrow and Blink both give Sumir with range 0. Mend heals by the fixed 0.2,
            // whatever the def's damage. An unmatched value yields null.
            var k = s switch
            {
                MSpecial.Leap => S("Salto", Kind.Slam, dm * 1.4f, cd, 9, 2.2f * sc, "", 0.4f),
                MSpecial.Charge => S("Investida", Kind.Dash, dm * 1.3f, cd, 10, sc, "", 0.5f),
                MSpecial.Volley or MSpecial.Summon => S("Rajada", Kind.Volley, dm * 0.8f, cd, 11, 0.35f, "", 0, 5),
                MSpecial.Slam => S("Pisão", Kind.Spin, dm * 1.6f, cd, 2.8f * sc, 0, "", 0.6f),
                MSpecial.SporeRing => S("Esporos", Kind.Spin, dm, cd, 4f * sc, 0, "", 1f),
                MSpecial.Breath => S("Sopro", Kind.Slash, dm * 1.5f, cd, 9, 30, ""),
                MSpecial.Strikes => S("Raios", Kind.Strikes, dm * 1.5f, cd, 25, 2.6f, "", 0.5f, 4),
                MSpecial.Explode => S("Explosão", Kind.Spin, dm * 3f, cd, 3f, 0, "", 0.5f),
                MSpecial.Web => S("Teia", Kind.Shot, dm * 0.5f, cd, 11, 0.5f, "", 1.5f),
                MSpecial.Mend => S("Cura", Kind.Heal, 0.2f, cd, 14, 0, ""),
                MSpecial.Burrow or MSpecial.Blink => S("Sumir", Kind.Blink, dm, cd, 0, 0, ""),
                MSpecial.Reap => S("Ceifa", Kind.Slash, dm * 2f, cd, 3.2f * sc, 110, "", 0.4f),
                _ => null,
            };
            // Monster specials are telegraphed before they land.
            if (k != null) k.windup = k.kind == Kind.Blink || k.kind == Kind.Heal ? 0.3f : 0.7f;
            // The result can be null, and the caller stores it as is in the monster's kit.
            return k;
        }
    }
}

/*
 * Holds the sky city's citizen names and lines, tavern patron lines, the stage artist and the
 * pickaxe tiers, plus a timed chatter routine and the dialogs of the city's NPCs. Each dialog
 * method builds a Dialog, adds options whose callbacks close it, open another dialog or spend
 * gold, and stores it in the dialog field, replacing whatever was there. Purchases check gold
 * first, then deduct it and apply the effect. Most of them save and reopen their own dialog, so
 * the gold figure, which is read when the text is built, is refreshed.
 */
using UnityEngine;

namespace SelvaNex
{
    // The sky city's people: the citizens' names and lines, their chatter, the stage artist and
    // the dialogs of the city's NPCs.
    public partial class WorldMode
    {
        static readonly string[] CitizenNames =
        {
            "Aelin", "Brisa", "Caelum", "Dália", "Elowen", "Faelar", "Galen", "Hélia", "Ilyra", "Joran",
            "Kaeli", "Lúthien", "Miren", "Nimue", "Orin", "Pérola", "Quelis", "Rowan", "Sylas", "Tália",
        };

        static readonly string[] CitizenLines =
        {
            "Que dia lindo em Himmelstor!",
            "Dizem que a Fonte da Luz Eterna cura qualquer cansaço.",
            "Você já viu o show no Palco Celeste? Imperdível!",
            "O Coliseu está cheio hoje, ouvi dizer que há apostas.",
            "A Arquiteta Celina desenha as casas mais bonitas do reino.",
            "Cuidado com a borda do disco, o vento lá é forte.",
            "O Ancião Elarion sabe segredos das armas antigas.",
            "Já provou o ensopado da Taverna do Dragão Dourado?",
            "À noite, cometas cruzam o céu. Faça um pedido!",
            "Os livros da Torre voam sozinhos, juro!",
        };

        static readonly string[] PatronLines =
        {
            "Mais uma rodada aqui!",
            "Esse bardo toca bem demais...",
            "Ouvi falar de um tesouro nas ilhas flutuantes.",
            "Saúde, aventureiro!",
            "Essa cerveja de mel é a melhor do céu.",
            "Um dia ainda vou vencer um gladiador no Coliseu.",
        };

        /// <summary>The artist of the sky stage.</summary>
        static readonly StageArtist Koerai = new StageArtist
        {
            name = "Koerai",
            title = "Estrela do Palco Celeste",
            song = "Koerai",
            look = () => new CharacterLook
            {
                gender = 1, hairStyle = Cosmetics.KoeraiHair, outfitStyle = Cosmetics.KoeraiOutfit, eyeStyle = 3, accessory = 0,
                hairO = VoxelFactory.Hex("1a1420"), skinO = VoxelFactory.Hex("ffe0c7"), accentO = VoxelFactory.Hex("d0142a"),
            },
            // a microphone in her right hand
            extras = m => VoxelFactory.Cube(m.handR, new Vector3(0f, -0.15f, 0.1f), new Vector3(0.09f, 0.3f, 0.09f), VoxelFactory.Hex("2a2433"), false, false, true, "Mic"),
            lines = new[]
            {
                "Oi, oi! Que bom ver você aqui no Palco Celeste!",
                "Essa próxima música é para quem luta sem desistir!",
                "O céu de Himmelstor é o melhor palco do mundo.",
                "Cante comigo! Ninguém está olhando... quase ninguém!",
            },
        };

        /// <summary>
        /// Indexed in step with PickaxePrices by tier. OpenPickaxeDialog reads a price only for the
        /// tier after the current one, so the entry at index 0 is never charged there; going from
        /// tier 1 to tier 2 costs 8000.
        /// </summary>
        static readonly string[] PickaxeNames = { "Picareta de Ferro", "Picareta de Aço", "Picareta de Mithril", "Picareta Celestial" };
        static readonly int[] PickaxePrices = { 0, 2000, 8000, 25000 };

        /// <summary>
        /// Clamping keeps a bad saved tier from throwing: -1 shows the iron pickaxe and 9 shows the
        /// celestial one.
        /// </summary>
        static string PickaxeName(int tier) { return PickaxeNames[Mathf.Clamp(tier, 0, PickaxeNames.Length - 1)]; }

        /// <summary>
        /// Countdown in seconds to the next chatter check. It starts at 0, so the first update in
        /// the sky runs a check at once.
        /// </summary>
        float socialT;

        /// <summary>Citizens near the player say one of their lines now and then.</summary>
        void UpdateSocialLife()
        {
            if (!inSky || player == null || citizens.Count == 0) return;
            socialT -= Time.deltaTime;
            if (socialT > 0f) return;
            // The timer is reset to 3 to 6 seconds before the search. A check that finds nobody
            // nearby still waits a full interval.
            socialT = Random.Range(3f, 6f);
            var pp = player.transform.position;
            // Distances are compared squared, so only a citizen closer than 8 units (64 squared)
            // can speak, and the nearest one wins.
            Citizen best = null; float bestD = 8f * 8f;
            foreach (var c in citizens)
            {
                // Null citizens and those with no lines are skipped, so the line index below is
                // never taken from an empty array.
                if (c == null || c.lines == null || c.lines.Length == 0) continue;
                float d = (c.transform.position - pp).sqrMagnitude;
                if (d < bestD) { bestD = d; best = c; }
            }
            if (best == null) return;
            // The integer Random.Range excludes its upper bound, so any line from 0 to Length-1
            // can be chosen. The text appears 2.4 units above the citizen.
            using (NetSync.Local())
                Fx.Text(best.lines[Random.Range(0, best.lines.Length)], best.transform.position + Vector3.up * 2.4f, Color.white, 0.45f, 3f);
        }

        // ---------------------------------------------------------------- dialogs

        void OpenGuideDialog()
        {
            // Each topic opens GuideTip, whose "Outra dica" option leads back here, so the player
            // can move between topics without closing.
            var d = new Dialog { title = "Guia Lyra  -  Dicas do reino", color = C("f2d16b") };
            d.text = "Bem-vindo a Himmelstor, a cidade sobre a Árvore do Mundo! Sobre o que quer saber?";
            d.Add("A cidade", () => GuideTip("No centro fica a Fonte da Luz Eterna. Ao norte, o Coliseu; a leste, o mercado e a forja; a oeste, a Taverna do Dragão Dourado. No anel externo ficam a Catedral, a Torre Celeste, o Castelo Imperial, o Estábulo e o Palco Celeste."));
            d.Add("Descer ao mundo", () => GuideTip("Pise no círculo de runas perto da praça para voltar à Árvore Mãe. Os santuários que você descobre viram pontos de viagem e de renascimento."));
            d.Add("Casas", () => GuideTip("Compre um terreno na placa dele e um projeto com a Arquiteta Celina, perto da Catedral. Depois aperte G dentro do terreno para construir."));
            // GuildCost is read each time the menu is built, so the price shown follows its
            // current value.
            d.Add("Guildas", () => GuideTip("A Lyra, Guardiã das Guildas, fica na porta da Torre de Oru. Fundar uma guilda custa " + GuildCost + " de ouro."));
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Replaces the guide menu with a single tip. Nothing is kept, and returning rebuilds the
        /// menu from scratch.
        /// </summary>
        void GuideTip(string text)
        {
            var d = new Dialog { title = "Guia Lyra", color = C("f2d16b"), text = text };
            d.Add("Outra dica", OpenGuideDialog);
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenNoticeBoard()
        {
            var d = new Dialog { title = "Quadro de avisos", color = C("a87a50") };
            d.text = "• Procura-se: coragem para o Coliseu. Prêmios em ouro! (Mestre Cassius)\n" +
                     "• Show de Koerai todas as noites no Palco Celeste.\n" +
                     "• Terrenos à venda em Himmelstor. Projetos com a Arquiteta Celina.\n" +
                     "• Perdeu algo? O Armazém do Guardião Bruno guarda seus itens.";
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// The gold figure is fixed when the dialog is built. TavernBuy reopens this dialog after a
        /// sale so the new amount is shown.
        /// </summary>
        void OpenTavernDialog(TavernInfo info)
        {
            var d = new Dialog { title = info.name, color = Gui.Accent };
            d.text = "O que vai ser hoje? Comida quente e bebida gelada, direto do balcão.\nVocê tem " + Save.gold + " de ouro.";
            // Every item here also restores full health, because TavernBuy does that for any
            // purchase and not only for the stew.
            d.Add("Ensopado do dia (30 ouro)  -  cura e +10% defesa", () => TavernBuy(info, 30, BuffKind.Defense, 0.1f, 300f));
            d.Add("Hidromel (20 ouro)  -  +10% dano", () => TavernBuy(info, 20, BuffKind.Damage, 0.1f, 300f));
            d.Add("Torta de maçã (25 ouro)  -  +15% experiência", () => TavernBuy(info, 25, BuffKind.Xp, 0.15f, 600f));
            d.Add("Fechar", Close);
            dialog = d;
        }

        void TavernBuy(TavernInfo info, int price, BuffKind kind, float value, float dur)
        {
            // Gold is checked before anything changes, so a failed purchase only shows a toast and
            // leaves the dialog open as it was.
            if (Save.gold < price) { Toast("Ouro insuficiente", "custa " + price + " ouro", Gui.Danger); return; }
            Save.gold -= price;
            if (player != null) player.hp = player.maxHp;
            AddBuff(kind, value, dur);
            Sfx.Play(Snd.Coin, 0.8f);
            // The purchase is saved before the dialog is rebuilt, so the reopened text shows the
            // deducted gold.
            WorldSave.Save();
            OpenTavernDialog(info);
        }

        void OpenBardDialog(TavernInfo info)
        {
            var d = new Dialog { title = "Bardo  -  " + info.name, color = C("d9b75a") };
            d.text = "Uma moeda para o bardo, e a taverna inteira canta!";
            // Unlike the tavern food, the song closes the dialog after it is bought and gives a
            // movement buff instead of healing.
            d.Add("Pedir uma música (10 ouro)", () =>
            {
                if (Save.gold < 10) { Toast("Ouro insuficiente", "a música custa 10 ouro", Gui.Danger); return; }
                Save.gold -= 10;
                Sfx.Play(Snd.Cheer, 0.7f, 1.1f, 0.05f);
                if (player != null) Fx.Text("♪", player.transform.position + Vector3.up * 2.4f, C("ffe680"), 1.2f, 1.6f);
                AddBuff(BuffKind.Move, 0.1f, 180f);
                Close();
            });
            d.Add("Ouvir uma história", () =>
            {
                // The story is a sub-dialog whose only option is Close, so there is no way back to
                // the bard menu from it.
                var s = new Dialog { title = "Bardo  -  " + info.name, color = C("d9b75a"),
                    text = "Contam que a Árvore Mãe cresceu até tocar as nuvens, e que os elfos ergueram Himmelstor em seus galhos. Dizem que uma grande serpente alada ainda dá voltas ao redor da cidade, guardando o céu." };
                s.Add("Fechar", Close);
                dialog = s;
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenFountainDialog()
        {
            var d = new Dialog { title = "Fonte da Luz Eterna", color = C("63c8ee") };
            d.text = "A água brilha com a luz do cristal. Dizem que uma moeda lançada aqui renova o corpo e apressa os passos.";
            d.Add("Jogar uma moeda (10 ouro)", () =>
            {
                // Same pattern as the bard's song: the coin buys a full heal and a movement buff,
                // then the dialog closes.
                if (Save.gold < 10) { Toast("Ouro insuficiente", "jogue 10 ouro na fonte", Gui.Danger); return; }
                Save.gold -= 10;
                if (player != null) player.hp = player.maxHp;
                AddBuff(BuffKind.Move, 0.15f, 120f);
                Sfx.Play(Snd.Splash, 0.7f);
                Close();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenPriestDialog()
        {
            var d = new Dialog { title = "Padre Aurélio  -  Catedral", color = C("ffe0a0") };
            d.text = "Paz, viajante. A luz dos vitrais cura quem chega cansado da estrada.";
            d.Add("Receber uma bênção", () =>
            {
                // The blessing is free and can be repeated. Each use heals fully and calls AddBuff
                // again for defense.
                if (player != null) player.hp = player.maxHp;
                AddBuff(BuffKind.Defense, 0.1f, 600f);
                Sfx.Play(Snd.Rune, 0.7f);
                if (player != null) Fx.Burst(player.transform.position + Vector3.up, C("ffe0a0"), 20, 3f, 0.1f, 1f, -1f, 0.6f);
                Close();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenAlchemyDialog()
        {
            var d = new Dialog { title = "Alquimista Lira  -  Alquimia", color = C("8ae06a") };
            d.text = "Elixires fresquinhos, borbulhando! Cada um dura dez minutos.\nVocê tem " + Save.gold + " de ouro.";
            d.Add("Elixir da Fúria (120 ouro)  -  +20% dano", () => AlchemyBuy(120, BuffKind.Damage, 0.2f));
            d.Add("Elixir de Pedra (120 ouro)  -  +20% defesa", () => AlchemyBuy(120, BuffKind.Defense, 0.2f));
            d.Add("Elixir do Sábio (150 ouro)  -  +25% experiência", () => AlchemyBuy(150, BuffKind.Xp, 0.25f));
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Every elixir gets the same duration of 600, whereas TavernBuy takes the duration as a
        /// parameter. Health is not restored here.
        /// </summary>
        void AlchemyBuy(int price, BuffKind kind, float value)
        {
            if (Save.gold < price) { Toast("Ouro insuficiente", "o elixir custa " + price + " ouro", Gui.Danger); return; }
            Save.gold -= price;
            AddBuff(kind, value, 600f);
            Sfx.Play(Snd.Coin, 0.8f);
            WorldSave.Save();
            OpenAlchemyDialog();
        }

        void OpenPickaxeDialog()
        {
            var d = new Dialog { title = "Ferreira Hana  -  Picaretas", color = VoxelFactory.Hex("ff9a3c") };
            // The tier is clamped here too, so the next-tier check and the price lookup below stay
            // inside the arrays.
            int cur = Mathf.Clamp(Save.pickaxe, 0, PickaxeNames.Length - 1);
            d.text = "Sua picareta: " + PickaxeName(cur) + ". Picaretas melhores tiram mais minério de cada veio.";
            // Only the tier directly above the current one is offered. At the top tier, a note is
            // added to the text instead of a buy option.
            if (cur + 1 < PickaxeNames.Length)
            {
                // The lambda captures next and price when the dialog is built. For example, with
                // cur 1 the button offers the mithril pickaxe for 8000.
                int next = cur + 1, price = PickaxePrices[next];
                // "N0" formats the price with group separators for the current culture, for
                // example 25,000.
                d.Add(PickaxeName(next) + " (" + price.ToString("N0") + " ouro)", () =>
                {
                    if (Save.gold < price) { Toast("Ouro insuficiente", PickaxeName(next) + " custa " + price.ToString("N0"), Gui.Danger); return; }
                    Save.gold -= price;
                    Save.pickaxe = next;
                    Sfx.Play(Snd.Anvil, 0.9f);
                    Toast("Nova picareta!", PickaxeName(next), VoxelFactory.Hex("ff9a3c"));
                    WorldSave.Save();
                    // Reopening rebuilds the dialog from the new tier, so the following upgrade,
                    // or the top-tier note, is offered straight away.
                    OpenPickaxeDialog();
                });
            }
            else d.text += "\nVocê já tem a melhor picareta que existe!";
            // "Voltar" goes back to the smith's main dialog instead of closing.
            d.Add("Voltar", OpenSmithDialog);
            d.Add("Fechar", Close);
            dialog = d;
        }
    }
}

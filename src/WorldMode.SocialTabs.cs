/*
 * Draws the party, friends and guild tabs of the social panel as immediate-mode GUI. Each tab gets
 * a bounding Rect and stacks rows downward from b.y with a running y. Buttons either change local
 * state (Save.friends, dialog, showSocial, chat text) or send social messages through
 * WorldNet.I.SendSocial. The same part also runs the hat seller's dialogs and shop entry, and
 * rolls boss hat drops that unlock a cosmetic locally and then start a delayed celebration
 * coroutine. The housing half reserves ring-shaped sky lots, then builds a LotView per lot with a
 * frame and a sign interactable, keyed by realm or sky index, and checks plot edit rights against
 * the save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawPartyTab(Rect b)
        {
            // y is the running top of the next element; every drawn block advances it by its
            // height plus a gap.
            float y = b.y;
            // Outside a party the tab shows only the help text and returns before touching
            // partyIds.
            if (!InParty)
            {
                Gui.Para(new Rect(b.x, y, b.width - 20, 80), "Você não está num grupo. Chegue perto de alguém e aperte F para convidar, use a aba Amigos ou digite <b>/convidar Nome</b> no chat. No grupo: XP dividido, vida dos membros na tela, buffs e curas valem para todos e chat com <b>/p</b>.", 17, new Color(1, 1, 1, 0.82f));
                return;
            }
            Gui.Text(new Rect(b.x, y, b.width, 30), "MEMBROS (" + partyIds.Count + "/5)", 20, Color.white);
            y += 40;
            foreach (uint id in partyIds)
            {
                Rect row = new Rect(b.x, y, b.width, 50);
                // The local player is matched by network id, so its row uses the saved character
                // name and the local player fighter instead of a remote lookup.
                bool isMe = id == WorldNet.I.MyId;
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), isMe);
                Gui.TextFit(new Rect(row.x + 14, row.y + 12, 490, 28), (id == partyLeader ? "★ " : "") + (isMe ? Save.charName + " (você)" : NameIn(id)), 20, Color.white);
                // RemoteFighter can return null, for example when the member is not near or not
                // loaded, and then the row simply has no health bar.
                Fighter f = isMe ? player : RemoteFighter(id);
                if (f != null)
                {
                    Gui.Bar(new Rect(row.x + 520, row.y + 20, 260, 10), f.HpFrac, new Color(0.42f, 0.95f, 0.6f), new Color(1, 1, 1, 0.12f));
                }
                // Whisper is offered only on other members' rows; it closes the social panel so
                // the chat field it opens is not covered.
                if (!isMe && Gui.Button(new Rect(row.xMax - 150, row.y + 6, 140, 38), "Sussurrar", Gui.PanelLight, 15))
                {
                    showSocial = false;
                    OpenChatWith("/w " + NameIn(id) + " ");
                }
                // Rows are 50 tall on a 56 step, leaving a 6 px gap between them.
                y += 56;
            }
            y += 10;
            // The label depends on leadership, but both cases call the same LeaveParty.
            if (Gui.Button(new Rect(b.x, y, 240, 50), partyLeader == WorldNet.I.MyId ? "Desfazer grupo" : "Sair do grupo", new Color(0.35f, 0.12f, 0.12f, 0.95f), 18))
                LeaveParty();
        }

        void DrawFriendsTab(Rect b)
        {
            float y = b.y;
            Gui.Text(new Rect(b.x, y + 8, 200, 30), "Adicionar:", 18, Color.white, TextAnchor.UpperLeft, 2);
            friendText = Gui.Field(new Rect(b.x + 120, y, 320, 44), friendText, 16, false, "FriendName");
            if (Gui.Button(new Rect(b.x + 452, y, 200, 44), "Enviar pedido", Gui.PanelLight, 16))
            {
                SendFriendRequest(friendText);
                friendText = "";
                // Clearing keyboard focus makes the text field drop its edit state, so the emptied
                // friendText actually shows instead of the field keeping the typed name.
                GUIUtility.keyboardControl = 0;
            }
            y += 60;
            if (Save.friends.Count == 0)
            {
                Gui.Para(new Rect(b.x, y, b.width - 20, 60), "Nenhum amigo ainda. Mande um pedido pelo nome do personagem ou chegue perto de alguém e aperte F.", 17, new Color(1, 1, 1, 0.82f));
                return;
            }
            List<string> sorted = new List<string>(Save.friends);
            // Online friends sort first: the comparator compares c against a, so a name found in
            // onlineWho (1) comes before one that is not (0). List.Sort is not stable, so the
            // order within each group is not guaranteed.
            sorted.Sort((a, c) => (onlineWho.ContainsKey(c.ToLowerInvariant()) ? 1 : 0).CompareTo(onlineWho.ContainsKey(a.ToLowerInvariant()) ? 1 : 0));
            // Iterating a sorted copy leaves Save.friends untouched, and lets the Remove button
            // below change Save.friends while this loop runs.
            foreach (string n in sorted)
            {
                // Stops before a row whose 50 px would run past the bottom edge; friends past that
                // point are not drawn.
                if (y > b.yMax - 56) break;
                // onlineWho is keyed by lower-case names, so lookups ignore the case of the saved
                // name; where holds the value stored for that friend.
                bool on = onlineWho.TryGetValue(n.ToLowerInvariant(), out int where);
                Rect row = new Rect(b.x, y, b.width, 50);
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), false);
                Gui.RoundRect(new Rect(row.x + 12, row.y + 19, 12, 12), on ? new Color(0.5f, 1f, 0.6f) : new Color(0.6f, 0.6f, 0.65f), 6f);
                Gui.TextFit(new Rect(row.x + 34, row.y + 12, 230, 28), n, 20, on ? Color.white : new Color(1, 1, 1, 0.5f));
                // A where value of 1 adds the place label after "online"; any other value shows
                // just "online".
                Gui.TextFit(new Rect(row.x + 270, row.y + 14, row.width - 750, 24), on ? (where == 1 ? "online  •  Valhar" : "online") : "offline", 15, on ? new Color(0.75f, 1f, 0.8f) : Gui.GlassHint);
                // Whisper and invite exist only for online friends, while Remove is always
                // offered.
                if (on && Gui.Button(new Rect(row.xMax - 470, row.y + 6, 150, 38), "Sussurrar", Gui.PanelLight, 15))
                {
                    showSocial = false;
                    OpenChatWith("/w " + n + " ");
                }
                if (on && Gui.Button(new Rect(row.xMax - 310, row.y + 6, 150, 38), "Convidar", Gui.PanelLight, 15))
                    InviteToPartyByName(n);
                if (Gui.Button(new Rect(row.xMax - 150, row.y + 6, 140, 38), "Remover", new Color(0.3f, 0.12f, 0.12f, 0.95f), 15))
                {
                    // Removal is saved right away through WorldSave.Save, so it survives a restart
                    // without any other save point.
                    Save.friends.Remove(n);
                    WorldSave.Save();
                }
                y += 56;
            }
        }

        // Guild: founding (only at the Sky Tower), emblem, roster, invites and rank management.
        void DrawGuildTab(Rect b)
        {
            float y = b.y;
            // guildMsg stays on screen until guildMsgUntil on the unscaled clock, so it still
            // times out while the game's time scale is changed.
            if (Time.unscaledTime < guildMsgUntil)
                Gui.Text(new Rect(b.x, b.yMax - 30, b.width, 26), guildMsg, 17, new Color(1f, 0.65f, 0.55f), TextAnchor.UpperLeft);
            if (myGuild == null)
            {
                // Founding needs all three: being in the sky, having a player, and standing within
                // 9 units of GuildPos.
                bool atTower = inSky && player != null && (player.transform.position - GuildPos).magnitude < 9f;
                Gui.Text(new Rect(b.x, y, b.width, 30), "FUNDAR UMA GUILDA", 24, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Para(new Rect(b.x, y + 32, b.width - 20, 24), "Custa " + GuildCost + " de ouro. Fale com a Lyra, Guardiã das Guildas, em Himmelstor (perto da Torre de Oru).", 16, new Color(1, 1, 1, 0.72f));
                y += 72;
                Gui.Text(new Rect(b.x, y + 8, 160, 30), "Nome", 18, Color.white, TextAnchor.UpperLeft, 2);
                gName = Gui.Field(new Rect(b.x + 120, y, 380, 44), gName, 20, false, "GuildName");
                Gui.Text(new Rect(b.x + 530, y + 8, 160, 30), "Sigla", 18, Color.white, TextAnchor.UpperLeft, 2);
                // The tag is upper-cased before it goes into the field each frame, so typed
                // lower-case letters show as capitals at once.
                gTag = Gui.Field(new Rect(b.x + 600, y, 140, 44), (gTag ?? "").ToUpperInvariant(), 4, false, "GuildTag");
                y += 60;
                Gui.Text(new Rect(b.x, y + 6, 160, 30), "Cor principal", 18, Color.white, TextAnchor.UpperLeft, 2);
                for (int i = 0; i < GuildPalette.Length; i++)
                {
                    Rect r = new Rect(b.x + 160 + i * 46, y, 40, 40);
                    Gui.Rect(r, GuildPalette[i]);
                    if (gColA == i) Gui.Frame(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), Color.white, 2);
                    // An invisible button over each swatch catches the click; the white frame
                    // above marks the selected index.
                    if (GUI.Button(r, GUIContent.none, GUIStyle.none)) gColA = i;
                }
                y += 52;
                Gui.Text(new Rect(b.x, y + 6, 160, 30), "Cor de fundo", 18, Color.white, TextAnchor.UpperLeft, 2);
                for (int i = 0; i < GuildPalette.Length; i++)
                {
                    Rect r = new Rect(b.x + 160 + i * 46, y, 40, 40);
                    Gui.Rect(r, GuildPalette[i]);
                    if (gColB == i) Gui.Frame(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), Color.white, 2);
                    if (GUI.Button(r, GUIContent.none, GUIStyle.none)) gColB = i;
                }
                y += 56;
                Gui.Text(new Rect(b.x, y + 14, 160, 30), "Emblema", 18, Color.white, TextAnchor.UpperLeft, 2);
                for (int i = 0; i < EmblemNames.Length; i++)
                {
                    Rect r = new Rect(b.x + 160 + i * 62, y, 54, 54);
                    // Emblem previews use the currently picked primary and background colours, so
                    // changing a swatch recolours all of them on the next frame.
                    DrawEmblem(r, i, GuildPalette[gColA], GuildPalette[gColB]);
                    if (gEmblem == i) Gui.Frame(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), Color.white, 2.5f);
                    if (r.Contains(Event.current.mousePosition))
                        Gui.Text(new Rect(r.x - 30, r.yMax + 2, r.width + 60, 18), EmblemNames[i], 13, Color.white, TextAnchor.UpperCenter);
                    if (GUI.Button(r, GUIContent.none, GUIStyle.none)) gEmblem = i;
                }
                y += 90;
                Rect card = new Rect(b.x, y, 520, 140);
                Gui.GlassInset(card);
                DrawEmblem(new Rect(card.x + 16, card.y + 16, 108, 108), gEmblem, GuildPalette[gColA], GuildPalette[gColB]);
                // Empty tag or name fields fall back to placeholder text, so the preview card
                // never shows blank brackets.
                string tag = string.IsNullOrEmpty(gTag) ? "TAG" : gTag.ToUpperInvariant();
                Gui.TextFit(new Rect(card.x + 140, card.y + 26, 365, 40), "[" + tag + "] " + (string.IsNullOrEmpty(gName) ? "Nome da guilda" : gName), 26, GuildPalette[gColA], TextAnchor.UpperLeft, 2);
                Gui.TextFit(new Rect(card.x + 140, card.y + 76, 365, 30), "[" + tag + "] " + Save.charName, 18, Color.white);
                Rect h = new Rect(b.x + 560, y + 40, 320, 64);
                // Gui.Button is evaluated before the atTower test, so the button is always drawn
                // and clickable, but CreateGuild runs only at the tower.
                if (Gui.Button(h, atTower ? ("FUNDAR (" + GuildCost + " ouro)") : "Vá até a Lyra no céu", atTower ? Gui.Accent : Gui.PanelLight, 22) && atTower)
                    CreateGuild();
                return;
            }
            Color mine = RGB(myGuild.colA);
            DrawEmblem(new Rect(b.x, y, EmblemSize, EmblemSize), myGuild.emblem, mine, RGB(myGuild.colB));
            Gui.TextFit(new Rect(b.x + 130, y + 6, b.width - 140, 44), "[" + myGuild.tag + "] " + myGuild.name, 34, mine, TextAnchor.UpperLeft, 2);
            int on = 0;
            // Counts members flagged online for the header line.
            foreach (GuildMember g in myGuild.members) if (g.online) on++;
            Gui.TextFit(new Rect(b.x + 132, y + 54, b.width - 142, 26), "Líder: " + myGuild.leader + "   •   " + myGuild.members.Count + " membros, " + on + " online   •   chat da guilda: /g mensagem", 17, new Color(1, 1, 1, 0.75f));
            y += EmblemSize + 20;
            // Roles as displayed below: 2 is leader, 1 officer, 0 member; inviting needs officer
            // or higher and a live connection.
            int role = MyGuildRole();
            if (role >= 1 && WorldNet.Online)
            {
                Gui.Text(new Rect(b.x, y + 8, 200, 30), "Convidar:", 18, Color.white, TextAnchor.UpperLeft, 2);
                guildInviteText = Gui.Field(new Rect(b.x + 110, y, 320, 44), guildInviteText, 16, false, "GuildInvite");
                if (Gui.Button(new Rect(b.x + 442, y, 200, 44), "Enviar convite", Gui.PanelLight, 16))
                {
                    // The lambda captures this trimmed local, not the field, so clearing
                    // guildInviteText below cannot change the name that gets written.
                    string target = guildInviteText.Trim();
                    WorldNet.I.SendSocial(WorldProto.SoGuildInvite, w => w.Write(target));
                    AddChat("Guilda", "Convite enviado para " + target + ".", GuildCol);
                    guildInviteText = "";
                    GUIUtility.keyboardControl = 0;
                }
                y += 60;
            }
            List<GuildMember> rows = new List<GuildMember>(myGuild.members);
            // Sorted by role descending (leader, officers, members), then online before offline,
            // because the bool comparison is also done c against a.
            rows.Sort((a, c) => c.role != a.role ? c.role.CompareTo(a.role) : c.online.CompareTo(a.online));
            foreach (GuildMember g in rows)
            {
                // Keeps 110 px free at the bottom for the leave button at yMax - 70 and the timed
                // message at yMax - 30.
                if (y > b.yMax - 110) break;
                Rect row = new Rect(b.x, y, b.width, 44);
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), g.name == Save.charName);
                Gui.RoundRect(new Rect(row.x + 12, row.y + 16, 12, 12), g.online ? new Color(0.5f, 1f, 0.6f) : new Color(0.6f, 0.6f, 0.65f), 6f);
                Gui.TextFit(new Rect(row.x + 34, row.y + 9, 370, 28), g.name + (g.name == Save.charName ? " (você)" : ""), 19, g.online ? Color.white : new Color(1, 1, 1, 0.5f));
                Gui.Text(new Rect(row.x + 420, row.y + 11, 200, 24), g.role == 2 ? "Líder" : g.role == 1 ? "Oficial" : "Membro", 16, g.role == 2 ? Color.white : g.role == 1 ? new Color(1, 1, 1, 0.8f) : Gui.GlassHint);
                // Only the leader gets promote and kick buttons, and never on a leader's own row.
                if (role == 2 && g.role != 2 && WorldNet.Online)
                {
                    // A per-row copy of the name, so each button's lambda sends its own member's
                    // name.
                    string nm = g.name;
                    // Promote and demote both send SoGuildPromote with the name; only the label
                    // follows the member's current role.
                    if (Gui.Button(new Rect(row.xMax - 300, row.y + 4, 140, 36), g.role == 1 ? "Rebaixar" : "Promover", Gui.PanelLight, 14))
                        WorldNet.I.SendSocial(WorldProto.SoGuildPromote, w => w.Write(nm));
                    if (Gui.Button(new Rect(row.xMax - 150, row.y + 4, 140, 36), "Expulsar", new Color(0.3f, 0.12f, 0.12f, 0.95f), 14))
                        WorldNet.I.SendSocial(WorldProto.SoGuildKick, w => w.Write(nm));
                }
                y += 48;
            }
            if (Gui.Button(new Rect(b.x, b.yMax - 70, 240, 50), "Sair da guilda", new Color(0.35f, 0.12f, 0.12f, 0.95f), 18))
            {
                dialog = new Dialog { title = "Sair da guilda?", color = new Color(1f, 0.5f, 0.45f),
                    text = role == 2 && myGuild.members.Count > 1 ? "Você é o líder: a liderança passa para um oficial (ou outro membro)." : "Tem certeza?" };
                // The dialog is cleared before LeaveGuild runs.
                dialog.Add("Sair", () => { dialog = null; LeaveGuild(); });
                dialog.Add("Cancelar", Close);
            }
        }

        void OpenChatWith(string prefix)
        {
            // The chat is opened first and the prefix is set after, so the field starts with text
            // such as "/w " plus the name, ready for the message.
            OpenChat();
            chatText = prefix;
        }

        List<CosmeticEntry> HatShopEntries()
        {
            // Built once and cached in hatEntries; later calls return the same list without
            // rebuilding it.
            if (hatEntries != null) return hatEntries;
            hatEntries = new List<CosmeticEntry>();
            // Shop hats come first, then boss hats, so rare hats appear after the purchasable
            // ones; ids that Cosmetics.Find does not resolve are skipped.
            foreach (int i in Cosmetics.ShopHats)
            {
                CosmeticEntry e = Cosmetics.Find(CosmeticKind.Accessory, i);
                if (e != null) hatEntries.Add(e);
            }
            foreach (int i in Cosmetics.BossHats)
            {
                CosmeticEntry e = Cosmetics.Find(CosmeticKind.Accessory, i);
                if (e != null) hatEntries.Add(e);
            }
            return hatEntries;
        }

        // The chapeleria: a table with a glowing display hat in Lyra's room of the Sky Tower.
        void BuildHatStand()
        {
            // Every piece is placed at fixed coordinates offset from this x, z, so moving the
            // stand means changing only these two values.
            float x = 49.4f, z = -9.6f;
            SB(x, 0f, z, 0.6f, 0.12f, 0.6f, C("8a6040"), false, false);        // base
            SB(x, 0.12f, z, 0.12f, 1.5f, 0.12f, C("8a6040"), false, false);    // stem
            SB(x, 1.0f, z, 0.9f, 0.08f, 0.08f, C("8a6040"), false, false);     // crossbar
            SB(x, 1.62f, z, 0.62f, 0.04f, 0.62f, C("ffb347"), false, false);   // display cushion
            // A showpiece hat so the room shows what's for sale.
            SB(x, 1.66f, z, 0.38f, 0.34f, 0.38f, C("ffb347"), false, false);
            SB(x, 1.68f, z, 0.4f, 0.07f, 0.4f, C("ffb347"), false, false);
            // The two smaller displays sit on the crossbar near its ends, 0.42 to either side of
            // the stem.
            SB(x - 0.42f, 1.08f, z, 0.36f, 0.04f, 0.36f, C("e8c870"), false, false);
            SB(x - 0.42f, 1.12f, z, 0.22f, 0.12f, 0.22f, C("e8c870"), false, false);
            SB(x - 0.42f, 1.12f, z, 0.23f, 0.04f, 0.23f, C("d0433a"), false, false);
            SB(x + 0.42f, 1.08f, z, 0.26f, 0.10f, 0.26f, C("c0453c"), false, false);
            SB(x + 0.42f, 1.18f, z, 0.06f, 0.05f, 0.06f, C("2ed8ff"), false, false);
            // Sign pointing to the private room.
            SB(46f, 2.35f, -8.15f, 2.2f, 0.5f, 0.08f, C("ffb347"), false, true);
        }

        void BuildHatShopNpc()
        {
            // Mimi stands inside the glass chapeleria; her big round hat says "milliner" at a glance.
            MakeNpc("Chapeleira Mimi", "Chapéus", new Vector3(46f, SkyY + 0.4f, -11.6f),
                new CharacterLook { gender = 1, hairStyle = 6, eyeStyle = 3, outfitStyle = 5,
                    hairO = C("60424a"), skinO = C("ffe0c7"), eyeO = C("3fa9ff"), outfitO = C("8f6a9e"), accentO = C("ffb347"), accessory = 25 },
                OpenHatDialog);
        }

        void OpenHatDialog()
        {
            int rare = 0;
            // Counts how many boss hats are already unlocked for the "rare/total" line, such as 3
            // unlocked out of all BossHats.
            foreach (int i in Cosmetics.BossHats) if (Cosmetics.IsUnlocked(CosmeticKind.Accessory, i)) rare++;
            dialog = new Dialog { title = "Chapeleira Mimi", color = HatColor,
                text = "Bem-vindo à minha chapelaria! Cartolas, boinas, coroas... tudo feito à mão.\n" +
                    "Os chapéus mais raros eu não vendo: só os chefes guardam esses. Derrote-os e o chapéu vai direto para a sua coleção!\n" +
                    "Chapéus raros: " + rare + "/" + Cosmetics.BossHats.Length };
            dialog.Add("Ver os chapéus", () => { dialog = null; OpenHatShop(); });
            dialog.Add("Chapéus raros", OpenRareHatsDialog);
            dialog.Add("Fechar", Close);
        }

        void OpenRareHatsDialog()
        {
            // A new dialog is assembled in d and only assigned at the end, replacing the one that
            // opened it.
            Dialog d = new Dialog { title = "Chapéus raros", color = VoxelFactory.Hex("ffd34d") };
            string t = "Chefes de região: 12% de chance.  Raijorn e chefes do mar: 35%.\nSó cai um chapéu que você ainda não tem.\n";
            foreach (int i in Cosmetics.BossHats)
                t += "\n" + Cosmetics.Name(CosmeticKind.Accessory, i) + (Cosmetics.IsUnlocked(CosmeticKind.Accessory, i) ? "  -  obtido" : "  -  ainda não");
            d.text = t;
            d.Add("Ver os chapéus", () => { dialog = null; OpenHatShop(); });
            d.Add("Fechar", Close);
            dialog = d;
        }

        void OpenHatShop()
        {
            // The wardrobe is opened on tab 1 first, then hatShop is set and the scroll reset to
            // the top, so the shop view always starts from its first entry.
            OpenWardrobeTab(1);
            hatShop = true;
            shopScroll = Vector2.zero;
        }

        // Boss hats: a 12% drop for region chefes (35% for the sea and Raijorn), and never a hat you already have.
        void TryDropBossHat(MonsterDef d, int level, Vector3 pos)
        {
            // Only bosses can drop hats; a null or non-boss definition returns at once.
            if (d == null || !d.boss) return;
            // Bosses of the regions: 12%. Raijorn and the sea bosses: 35%.
            float chance = d.sea ? 0.35f : d.giant ? 0.12f : 0.35f;
            // A roll below chance drops a hat: with 0.12, a roll of 0.05 continues and 0.2
            // returns.
            if (rng.NextDouble() >= chance) return;
            List<int> missing = new List<int>();
            // Only hats not yet unlocked qualify, so a drop never repeats a hat already owned.
            foreach (int i in Cosmetics.BossHats) if (!Cosmetics.IsUnlocked(CosmeticKind.Accessory, i)) missing.Add(i);
            if (missing.Count == 0) return;                        // all of them already: nothing more to drop
            // Picks uniformly among the missing hats; idx is a hat id from BossHats, not a
            // position in it.
            int idx = missing[rng.Next(missing.Count)];
            // The unlock happens here, before any effect, so the hat is owned even if the
            // coroutine below is stopped.
            Cosmetics.Unlock(CosmeticKind.Accessory, idx);
            string name = Cosmetics.Name(CosmeticKind.Accessory, idx);
            Color gold = VoxelFactory.Hex("ffd34d");
            // The hat rises from the carcass right away (local only: each client grants its own copy).
            Fx.Text("CHAPÉU RARO!", pos + Vector3.up * 4.2f, gold, 0.8f, 2f);
            AddChat("Sistema", "Você conseguiu um chapéu raro: " + name + "! Ele foi para a sua coleção.", gold);
            StartCoroutine(HatDropFx(name));
        }

        System.Collections.IEnumerator HatDropFx(string hatName)
        {
            // The carcass fades first; then the loud part: banner, fanfare, confetti, cheer.
            yield return new WaitForSecondsRealtime(4.2f);
            Color gold = VoxelFactory.Hex("ffd34d");
            Fx.Banner("CHAPÉU RARO!", hatName + " foi para a sua coleção", gold, 3.5f);
            Sfx.Play(Snd.Loot, 1f, 1.1f, 0f);
            Sfx.Play(Snd.Cheer, 0.5f, 1.2f, 0.06f);
            // The player is checked again because it may be gone after the 4.2 s wait.
            if (player != null)
                Fx.Burst(player.transform.position + Vector3.up * 1.6f, gold, 30, 6f, 0.12f, 0.8f);
        }

        // ---------------- Homesteads: anywhere in the world, tile by tile ----------------

        static bool IsInterior(int kind) => kind >= 0 && kind < BuildItems.Length && BuildItems[kind].cat == 4;

        PlotData FindPlot(string key)
        {
            // Linear scan that skips null entries and returns the first plot whose key matches, or
            // null if none does.
            foreach (PlotData d in Save.plots) if (d != null && d.key == key) return d;
            return null;
        }

        /// <summary>
        /// Edit rights go to the owner or to anyone whose family list contains the owner's name; a
        /// null plot is never editable.
        /// </summary>
        bool CanEditPlot(PlotData d) => d != null && (d.owner == Save.charName || (Save.family != null && Save.family.Contains(d.owner)));

        // Up in the sky: fixed lots scattered over the islands.
        void ReserveSkyLots()
        {
            // Cleared first so running this again does not pile up duplicate lots.
            skyLots.Clear();
            float[] zoneR = { 165f, 300f, 222f, 340f };
            foreach (float r in zoneR)
            {
                // Start angle and angular step depend on the ring radius, staggering lots from one
                // ring to the next.
                float start = r > SerpentR ? 3f : r > 200f && r < 250f ? 14f : 8f;
                int first = skyLots.Count;
                // The cap counts lots accepted on this ring (from first), not angles tried. For r
                // = 165 the step is 24°, giving at most 15 candidate angles with a cap of 12 lots.
                for (float a = start; a < 360f && skyLots.Count - first < (r < 200f || r == 300f ? 12 : 32); a += r < 200f ? 24f : r > SerpentR ? 12f : r < 250f ? 18f : 15f)
                {
                    float x = Mathf.Cos(a * Mathf.Deg2Rad) * r, z = Mathf.Sin(a * Mathf.Deg2Rad) * r;
                    // A spot is skipped if already reserved within 15 units; an accepted one
                    // reserves 17 units around itself, so later lots on any ring keep clear of it.
                    if (!IsReserved(x, z, 15f))
                    {
                        skyLots.Add(new Vector3(x, SkyY, z));
                        Reserve(x, z, 17f);
                    }
                }
            }
        }

        void BuildLots()
        {
            lotViews.Clear();
            if (gen == null) return;
            // Keys come from the realm and the list index, such as "r0:3", so a saved plot stays
            // tied to that position in gen.lots.
            for (int i = 0; i < gen.lots.Count; i++) MakeLot("r" + gen.realm + ":" + i, gen.lots[i], false);
            // Sky lots are added only in realm 0, as "sky:0", "sky:1" and so on.
            if (gen.realm == 0)
                for (int i = 0; i < skyLots.Count; i++) MakeLot("sky:" + i, skyLots[i], true);
        }

        void ClearHousing()
        {
            lotViews.Clear();
            buildLot = null;
            // The ghost's GameObject is destroyed and the reference nulled, so later null checks
            // on buildGhost see it as gone.
            if (buildGhost != null) Destroy(buildGhost.gameObject);
            buildGhost = null;
        }

        void MakeLot(string key, Vector3 c, bool sky)
        {
            LotView lv = new LotView { key = key, c = c, sky = sky };
            // The lot root is parented without keeping world position and then placed at the world
            // centre c.
            lv.root = new GameObject("Terreno " + key).transform;
            lv.root.SetParent(root, false);
            lv.root.position = c;
            BuildLotFrame(lv);
            lv.signPos = c + new Vector3(0, 0, -10.6f);
            lv.it = new Interactable { pos = lv.signPos, radius = 3f };
            // The closure captures this lv, so using the sign opens the menu for this particular
            // lot.
            lv.it.use = () => LotMenu(lv);
            // The interactable is registered before the view is stored and its content rebuilt.
            interactables.Add(lv.it);
            lotViews.Add(lv);
            RebuildLotContent(lv);
        }

        void BuildLotFrame(LotView lv)
        {
            // h is the half-width of a lot: posts sit at (±h, ±h) and border strips run 2h long
            // along each edge.
            float h = WorldGen.LotHalf;
            Color stoneC = C("9a9284");
            // Four corner posts and a cobbled border: this is where YOUR tiles go.
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    VoxelFactory.Cube(lv.root, new Vector3(sx * h, 0.4f, sz * h), new Vector3(0.5f, 0.8f, 0.5f), stoneC, false, true, true, "v");
                    VoxelFactory.Cube(lv.root, new Vector3(sx * h, 0.85f, sz * h), new Vector3(0.6f, 0.12f, 0.6f), stoneC, false, false, true, "v");
                }
            // dz serves both axes: each pass lays one strip along the z = dz·h edge and one along
            // the x = dz·h edge, covering all four sides in two passes.
            foreach (int dz in new[] { -1, 1 })
            {
                VoxelFactory.Cube(lv.root, new Vector3(0, 0.03f, dz * h), new Vector3(h * 2, 0.06f, 0.25f), stoneC, false, false, false, "v");
                VoxelFactory.Cube(lv.root, new Vector3(dz * h, 0.03f, 0), new Vector3(0.25f, 0.06f, h * 2), stoneC, false, false, false, "v");
            }
            // The land's sign, framed so the interaction prompt has something to point at.
            Transform panel = VoxelFactory.Pivot(lv.root, new Vector3(0, 0, -h - 0.6f), "Placa");
            // The post and sign board hang from the "Placa" pivot set h + 0.6 south of the centre,
            // so they move with it.
            VoxelFactory.Cube(panel, new Vector3(0, 0.8f, 0), new Vector3(0.18f, 1.6f, 0.18f), C("8a6040"), false, true, true, "v");
            VoxelFactory.Cube(panel, new Vector3(0, 1.55f, -0.05f), new Vector3(1.6f, 0.8f, 0.1f), C("8a6040"), false, false, true, "v");
            VoxelFactory.Cube(panel, new Vector3(0, 1.55f, -0.11f), new Vector3(1.3f, 0.55f, 0.03f), C("f2ece0"), false, false, true, "Quadro");
        }
    }
}

/*
 * Builds the record other players see when inspecting this character, and runs a trade window with
 * one remote player through relayed messages. OpenTrade resets the shared trade fields. DrawTrade
 * lets the player toggle unequipped items and type a gold amount, and each change goes out through
 * SendTradeOffer, which clears both confirmation locks. Confirming relays a lock, and if the other
 * side had already locked, FinishTrade swaps the items and gold in the save and then CloseTrade
 * clears the state. Cancelling from the window relays STradeCancel when online.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// A null item shows "?", and runes show a rune tag in place of their power.
        /// </summary>
        static string ItemLabel(Item it) =>
            it == null ? "?" : it.name + "  •  nível " + it.level + (it.rune ? "  •  runa" : "  •  poder " + it.power);

        /// <summary>
        /// An item counts as equipped when its uid sits in any weapon's equip slot.
        /// </summary>
        bool IsEquipped(Item it) => Array.IndexOf(Save.weaponEquip, it.uid) >= 0;

        /// <summary>Power shown to others: the level plus what the equipped items add.</summary>
        int GearPower()
        {
            // Example: at level 5 with equipped items of power 12 and 8, this returns 50 + 12 + 8
            // = 70.
            int p = Save.level * 10;
            foreach (Item it in Save.items) if (IsEquipped(it)) p += it.power;
            return p;
        }

        /// <summary>What another player sees when inspecting us (read back in SInspectData).</summary>
        void WriteInspect(BinaryWriter w)
        {
            int best = 0;
            // Picks the weapon with the highest mastery level. Because the test is a strict >, a
            // tie keeps the lower index.
            for (int i = 1; i < Save.weaponLv.Length; i++) if (Save.weaponLv[i] > Save.weaponLv[best]) best = i;
            // bestItem can be null when that weapon has nothing equipped, and an empty name is
            // then written.
            Item bestItem = Save.items.Find(it => it.uid == Save.weaponEquip[best]);
            var eq = new List<Item>(); var bag = new List<Item>();
            foreach (Item it in Save.items) (IsEquipped(it) ? eq : bag).Add(it);
            // The reader must take the fields in exactly this order: name, level, power, best
            // weapon and its level, item name, then the equipped list and the bag list, each with
            // a count before its JSON entries.
            w.Write(MyName); w.Write(Save.level); w.Write(GearPower());
            w.Write(best); w.Write(Save.weaponLv[best]); w.Write(bestItem != null ? bestItem.name : "");
            w.Write(eq.Count); foreach (Item it in eq) w.Write(JsonUtility.ToJson(it));
            w.Write(bag.Count); foreach (Item it in bag) w.Write(JsonUtility.ToJson(it));
        }

        // ---------------- trade ----------------

        void OpenTrade(uint with)
        {
            showTrade = true;
            tradeWith = with;
            tradeMine.Clear();
            // The partner's items and gold start empty until their first offer arrives.
            tradeGold = tradeTheirGold = 0;
            tradeGoldText = "0";
            tradeTheirs = new List<Item>();
            tradeLockMine = tradeLockTheirs = false;
            showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = false;
        }

        void CloseTrade(bool tell)
        {
            // The cancel is relayed only when asked, when a partner is set and when online.
            // FinishTrade passes false, so a finished trade sends no cancel.
            if (tell && tradeWith != 0 && WorldNet.Online) WorldNet.I.SendRelay(tradeWith, Payload(STradeCancel, null));
            showTrade = false;
            tradeWith = 0;
            tradeMine.Clear();
            tradeTheirs = new List<Item>();
            tradeLockMine = tradeLockTheirs = false;
        }

        /// <summary>Our offer (gold and the items by uid) goes to the other side; both locks reset.</summary>
        void SendTradeOffer()
        {
            // A failed parse leaves tradeGold at 0. The clamp then caps it at the gold owned, so
            // "abc" becomes 0, and "999" with 300 gold becomes 300, written back into the field.
            int.TryParse(tradeGoldText, out tradeGold);
            tradeGold = Mathf.Clamp(tradeGold, 0, Save.gold);
            tradeGoldText = tradeGold.ToString();
            var offer = new List<Item>();
            // Offered uids that are no longer in the bag are left out of the message.
            foreach (int uid in tradeMine) { Item it = Save.items.Find(x => x.uid == uid); if (it != null) offer.Add(it); }
            // The amount is copied to a local so the writer lambda sends the value fixed at this
            // moment.
            int gold = tradeGold;
            WorldNet.I.SendRelay(tradeWith, Payload(STradeOffer, w =>
            {
                w.Write(gold); w.Write(offer.Count);
                foreach (Item it in offer) w.Write(JsonUtility.ToJson(it));
            }));
            // Any change to the offer voids both confirmations, so each side has to confirm the
            // new terms.
            tradeLockMine = tradeLockTheirs = false;
        }

        /// <summary>Both sides locked the same offers: each side gives its part and takes the other's.</summary>
        void FinishTrade()
        {
            foreach (int uid in tradeMine) Save.items.RemoveAll(x => x.uid == uid);
            // Example: with 100 gold, 30 given and 50 received, the new total is 70 + 50 = 120.
            Save.gold = Mathf.Max(0, Save.gold - tradeGold) + tradeTheirGold;
            // The uid is cleared so that AddItem gives the received item a fresh local uid,
            // because the partner's uid could clash with ours.
            foreach (Item it in tradeTheirs) { it.uid = 0; Save.AddItem(it); }
            WorldSave.Save();
            WorldNet.MarkDirty();
            AddChat("Troca", "Troca concluída com " + NameIn(tradeWith) + ".", Gui.Accent);
            Sfx.Play(Snd.Loot, 0.8f, 1.1f);
            CloseTrade(false);
        }

        void DrawTrade()
        {
            Rect p = new Rect(Gui.W / 2f - 600, 100, 1200, 800);
            Gui.Box(p, new Color(0.05f, 0.06f, 0.10f, 0.97f), Gui.Accent);
            Gui.TextFit(new Rect(p.x + 30, p.y + 16, 800, 44), "TROCA COM " + NameIn(tradeWith).ToUpperInvariant(), 32, Color.white, TextAnchor.UpperLeft, 2);
            if (Gui.Button(new Rect(p.xMax - 200, p.y + 18, 170, 44), "CANCELAR", new Color(0.35f, 0.12f, 0.12f, 0.95f), 18)) { CloseTrade(true); return; }
            // 90 is the two 30-pixel side margins plus the 30-pixel gap, so each column is (1200 -
            // 90) / 2 = 555 wide.
            float half = (p.width - 90) / 2f;
            Rect mine = new Rect(p.x + 30, p.y + 80, half, p.height - 200);
            Rect theirs = new Rect(mine.xMax + 30, mine.y, half, mine.height);

            Gui.Text(new Rect(mine.x, mine.y, mine.width, 30), "SUA OFERTA" + (tradeLockMine ? "  (confirmada)" : ""), 20, Color.white);
            float y = mine.y + 40;
            foreach (Item it in Save.items)
            {
                // Equipped items cannot be offered, so they are not listed.
                if (IsEquipped(it)) continue;
                // The list stops 60 pixels above the column's bottom to leave room for the gold
                // field. Items past that point are not shown.
                if (y > mine.yMax - 60) break;
                bool sel = tradeMine.Contains(it.uid);
                if (Gui.Button(new Rect(mine.x, y, mine.width, 40), (sel ? "✓ " : "") + ItemLabel(it), sel ? new Color(0.25f, 0.45f, 0.3f) : Gui.PanelLight, 15, sel))
                {
                    if (sel) tradeMine.Remove(it.uid); else tradeMine.Add(it.uid);
                    // Each toggle is sent at once, which also resets both locks.
                    SendTradeOffer();
                }
                y += 44;
            }
            Gui.Text(new Rect(mine.x, mine.yMax - 40, 100, 30), "Ouro", 18, Color.white);
            // Typed gold stays local until "Enviar oferta" or "Confirmar troca" sends it.
            tradeGoldText = Gui.Field(new Rect(mine.x + 80, mine.yMax - 48, 200, 44), tradeGoldText, 9, false, "TradeGold");

            Gui.Text(new Rect(theirs.x, theirs.y, theirs.width, 30), "OFERTA DE " + NameIn(tradeWith).ToUpperInvariant() + (tradeLockTheirs ? "  (confirmada)" : ""), 20, Color.white);
            y = theirs.y + 40;
            foreach (Item it in tradeTheirs)
            {
                if (y > theirs.yMax - 60) break;
                Gui.GlassRow(new Rect(theirs.x, y, theirs.width, 40), false, false);
                Gui.TextFit(new Rect(theirs.x + 12, y + 8, theirs.width - 24, 26), ItemLabel(it), 15, Color.white);
                y += 44;
            }
            Gui.Text(new Rect(theirs.x, theirs.yMax - 40, theirs.width, 30), "Ouro: " + tradeTheirGold, 18, Gui.Accent);

            if (Gui.Button(new Rect(p.x + 30, p.yMax - 90, 360, 60), "Enviar oferta", Gui.PanelLight, 20))
                SendTradeOffer();
            if (!tradeLockMine && Gui.Button(new Rect(p.x + 410, p.yMax - 90, 360, 60), "Confirmar troca", Gui.Accent, 20))
            {
                // If the typed gold differs from the last amount sent, the offer goes out first,
                // so the lock covers what is on screen. Resending clears the locks before ours is
                // set.
                if (tradeGoldText != tradeGold.ToString()) SendTradeOffer();
                tradeLockMine = true;
                WorldNet.I.SendRelay(tradeWith, Payload(STradeLock, w => w.Write(true)));
                // The trade completes on the side that confirms last, once it sees the other
                // side's lock.
                if (tradeLockTheirs) FinishTrade();
            }
        }
    }
}

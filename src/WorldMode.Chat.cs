/*
 * Handles the chat input, command parsing, the message log and the speech bubbles. OpenChat and
 * CloseChat toggle the input state. DrawChat reads the typed line on Enter and hands it to
 * SubmitChat, which runs a slash command, relays whispers and party lines through WorldNet, or
 * posts a public line. AddChat appends to the shared chat list that DrawChat and DrawBubbles both
 * read. Times use unscaled time, so fading and bubbles keep their pace if the game time scale
 * changes.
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
        /// Log length cap, seconds a line stays visible while chat is closed, and bubble lifetime
        /// in seconds.
        /// </summary>
        const int ChatKeep = 60;
        const float ChatFade = 12f;
        const float BubbleTime = 6f;

        public void AddChat(string name, string text, Color col)
        {
            chat.Add(new ChatLine { name = name, text = text, color = col, time = Time.unscaledTime });
            // Oldest lines are dropped from the front: at 61 lines one is removed, keeping the
            // newest 60.
            if (chat.Count > ChatKeep) chat.RemoveRange(0, chat.Count - ChatKeep);
        }

        void OpenChat()
        {
            chatOpen = true;
            chatOpenFrame = Time.frameCount;
            chatText = "";
        }

        void CloseChat()
        {
            chatOpen = false;
            chatClosedAt = Time.unscaledTime;
            chatText = "";
            // Clearing keyboardControl releases the text field's focus; chatClosedAt keeps the
            // moment of closing.
            GUIUtility.keyboardControl = 0;
        }

        /// <summary>The character's name (the profile's where the save has none); the arena uses it too.</summary>
        public static string MyName => string.IsNullOrEmpty(WorldSave.Current.charName) ? Profile.Current.playerName : WorldSave.Current.charName;

        static byte[] Payload(byte kind, Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // The layout is one kind byte followed by whatever the callback writes; a null
                // callback yields just the kind byte.
                w.Write(kind);
                write?.Invoke(w);
                // Flush comes before ToArray so buffered writer data reaches the stream.
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>A line typed in the chat: commands (/w, /p, /g, /convidar, /pk) or a public line.</summary>
        void SubmitChat(string text)
        {
            text = (text ?? "").Trim();
            if (text.Length == 0) return;
            // Text is trimmed and then capped at 200 characters, the same limit the input field
            // uses.
            if (text.Length > 200) text = text.Substring(0, 200);
            // Only the prefix tests use the lowered copy; substrings come from the original text
            // so names and messages keep their case.
            string lower = text.ToLowerInvariant();
            if (lower.StartsWith("/w "))
            {
                string rest = text.Substring(3).Trim();
                // For example, "/w Ana oi tudo" gives rest "Ana oi tudo", sp 3, to "Ana" and msg
                // "oi tudo". With no space there is no message, and the usage hint is shown.
                int sp = rest.IndexOf(' ');
                if (sp <= 0) { AddChat("Sistema", "Use: /w Nome mensagem", Gui.GlassHint); return; }
                string to = rest.Substring(0, sp), msg = rest.Substring(sp + 1).Trim();
                // The online check comes after parsing, so usage errors are reported even offline.
                if (!NeedOnline()) return;
                WorldNet.I.SendToName(to, Payload(SWhisper, w => { w.Write(MyName); w.Write(msg); }));
                AddChat("[para " + to + "]", msg, WhisperCol);
                return;
            }
            if (lower.StartsWith("/p "))
            {
                if (!InParty) { AddChat("Sistema", "Você não está num grupo.", Gui.GlassHint); return; }
                string msg = text.Substring(3).Trim();
                byte[] pl = Payload(SPartyChat, w => { w.Write(MyName); w.Write(msg); });
                // The party line goes to each member id except this client's, and the local echo
                // is added right after.
                foreach (uint id in partyIds) if (id != WorldNet.I.MyId) WorldNet.I.SendRelay(id, pl);
                AddChat("[Grupo] " + MyName, msg, PartyCol);
                return;
            }
            if (lower.StartsWith("/g "))
            {
                if (myGuild == null) { AddChat("Sistema", "Você não está numa guilda.", Gui.GlassHint); return; }
                if (!NeedOnline()) return;
                string msg = text.Substring(3).Trim();
                WorldNet.I.SendSocial(WorldProto.SoGuildChat, w => w.Write(msg));
                return;
            }
            if (lower.StartsWith("/convidar "))
            {
                // 10 is the length of "/convidar ", so the rest is the invitee's name.
                InviteToPartyByName(text.Substring(10).Trim());
                return;
            }
            if (lower == "/pk")
            {
                // /pk must match exactly, with nothing after it; it flips this client's PK flag
                // and zeroes statusTimer.
                pkOn = !pkOn;
                AddChat("Sistema", pkOn ? "Modo PK ligado: outros jogadores em PK podem atacar você." : "Modo PK desligado.", PkCol);
                statusTimer = 0f;
                return;
            }
            // Any other text is a public line. The local bubble is set whether online or not.
            playerBubble = text;
            playerBubbleUntil = Time.unscaledTime + BubbleTime;
            // Online the server sends the line back to everyone, this client included.
            if (WorldNet.Online) WorldNet.I.SendChat(text, Save.faction);
            else AddChat(MyName, text, Color.white);
        }

        bool NeedOnline()
        {
            if (WorldNet.Online) return true;
            AddChat("Sistema", "Você precisa estar online para isso.", Gui.GlassHint);
            return false;
        }

        static readonly Color WhisperCol = new Color(1f, 0.62f, 0.95f);
        static readonly Color PartyCol = new Color(0.55f, 0.85f, 1f);
        static readonly Color PkCol = new Color(1f, 0.35f, 0.3f);

        void DrawChat()
        {
            float x = 20f, w = 620f, lineH = 26f;
            float bottom = Gui.H - 150f;
            if (chatOpen)
            {
                Event e = Event.current;
                // The Enter that opened the chat this frame does not send it.
                if (e != null && e.type == EventType.KeyDown && Time.frameCount != chatOpenFrame && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
                {
                    // Consuming the event keeps the Enter from reaching other controls. The text
                    // is copied before CloseChat clears chatText.
                    e.Use();
                    string t = chatText;
                    CloseChat();
                    SubmitChat(t);
                    return;
                }
                Rect fr = new Rect(x, bottom + 6f, w, 40f);
                Gui.RoundRect(fr, new Color(0, 0, 0, 0.6f), 8f);
                // Focus is requested every frame for the control named Chat, so the field keeps
                // keyboard input while chat is open.
                GUI.FocusControl("Chat");
                GUI.SetNextControlName("Chat");
                chatText = Gui.Field(fr, chatText, 200, false, "Chat");
            }
            float y = bottom - lineH;
            int shown = 0;
            // Lines are drawn newest first, climbing one lineH at a time, at most 10 of them.
            for (int i = chat.Count - 1; i >= 0 && shown < 10; i--)
            {
                ChatLine l = chat[i];
                float age = Time.unscaledTime - l.time;
                // Closed chat fades over the last 2 s of ChatFade: age 11 gives (12-11)/2 = 0.5
                // alpha, and age 12 or more gives 0. Open chat shows every line at full alpha.
                float a = chatOpen ? 1f : Mathf.Clamp01((ChatFade - age) / 2f);
                // Lines further back are older still, so the first fully faded one ends the loop.
                if (a <= 0f) break;
                Color c = l.color; c.a *= a;
                Gui.TextFit(new Rect(x, y, w, lineH), l.name + ": " + l.text, 17, c, TextAnchor.UpperLeft, 1);
                y -= lineH;
                shown++;
            }
        }

        /// <summary>Speech bubbles over the local player and over remotes who spoke lately.</summary>
        void DrawBubbles()
        {
            if (cam == null) return;
            if (player != null && playerBubble != null && Time.unscaledTime < playerBubbleUntil)
                Bubble(player, playerBubble);
            if (WorldNet.I == null) return;
            foreach (var rm in WorldNet.I.remotes.Values)
            {
                if (rm.f == null) continue;
                // For each remote, the newest line under BubbleTime whose name matches becomes its
                // bubble. The scan stops at the first line that is too old.
                for (int i = chat.Count - 1; i >= 0; i--)
                {
                    ChatLine l = chat[i];
                    if (Time.unscaledTime - l.time > BubbleTime) break;
                    if (l.name == rm.name) { Bubble(rm.f, l.text); break; }
                }
            }
        }

        void Bubble(Fighter f, string text)
        {
            Vector3 sp = cam.WorldToScreenPoint(f.transform.position + Vector3.up * 3.1f);
            if (sp.z <= 0f) return;
            float sx = sp.x / Gui.Scale, sy = (Screen.height - sp.y) / Gui.Scale;
            // Width grows 9 px per character plus padding, clamped to 60..320; 10 characters give
            // 114 px.
            float w = Mathf.Clamp(text.Length * 9f + 24f, 60f, 320f);
            Rect r = new Rect(sx - w / 2f, sy - 44f, w, 38f);
            Gui.RoundRect(r, new Color(1f, 1f, 1f, 0.9f), 10f);
            Gui.TextFit(new Rect(r.x + 8, r.y + 6, r.width - 16, 26), text, 16, new Color(0.1f, 0.1f, 0.14f), TextAnchor.MiddleCenter);
        }
    }
}

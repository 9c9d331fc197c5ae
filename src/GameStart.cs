/*
 * Builds the first scene's objects once the scene has loaded, then runs the title menu as a small
 * state machine drawn every OnGUI frame. From the title the player goes either straight to the
 * character slots (offline) or through a login whose connect callback opens the slots. A slot
 * either enters the world or opens the new-character form. Play hides the menu and the login
 * scenery, and the world's exit handler, directly or after the arena menu, brings back the slots
 * and the scenery.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The game's start: builds what the first scene holds (camera and its rig, sky, effects)
    /// and opens the title menu over the login scenery.
    /// </summary>
    public static class GameStart
    {
        /// <summary>
        /// Runs once, after the first scene has loaded, with no object in the scene needed to call
        /// it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            var camGo = new GameObject("Main Camera");
            // Unity's Camera.main looks cameras up by the MainCamera tag, so code that reads
            // Camera.main finds this one.
            camGo.tag = "MainCamera";
            camGo.AddComponent<Camera>();
            camGo.AddComponent<CameraRig>();
            new GameObject("Background").AddComponent<Background>();
            new GameObject("Fx").AddComponent<Fx>();
            new GameObject("Title").AddComponent<TitleMenu>();
        }
    }

    /// <summary>The title: play offline or sign in, pick a character slot (or create one), enter the world.</summary>
    public class TitleMenu : MonoBehaviour
    {
        /// <summary>
        /// Number of slot rows listed, indexes 0 to 3; the list's height and the Back button's
        /// position grow with it.
        /// </summary>
        public const int Slots = 4;
        /// <summary>
        /// Hidden is the state while the world runs, and OnGUI draws nothing then.
        /// </summary>
        enum Stage { Title, Login, Slots, NewChar, Hidden }
        Stage stage = Stage.Title;
        /// <summary>
        /// status is the one message shown in red at the panel's foot; the buttons that change
        /// stage clear it.
        /// </summary>
        string server, user = "", pass = "", status = "", newName = "";
        /// <summary>
        /// The slot picked from an empty row, kept across frames until Create is clicked.
        /// </summary>
        int newSlot;

        void Start()
        {
            // The server field starts from the address that the last login attempt saved.
            server = WorldNet.SavedServer;
            ShowScenery(true);
        }

        void ShowScenery(bool on)
        {
            LoginScenery.Show(on);
            // The camera is only moved when the rig exists, and is snapped one unit above the
            // scenery's spot.
            if (on && CameraRig.I != null) CameraRig.I.SnapTo(LoginScenery.Spot + Vector3.up, 9f);
        }

        void OnGUI()
        {
            if (stage == Stage.Hidden) return;
            Gui.Begin();
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.25f));
            Gui.Text(new Rect(0, 90, Gui.W, 90), "SelvaNex", 72, Color.white, TextAnchor.MiddleCenter, 3);
            // One 520 by 560 panel, centred on the virtual width and running from y 230 to 790, is
            // shared by every stage.
            Rect p = new Rect(Gui.W / 2f - 260, 230, 520, 560);
            Gui.GlassPanel(p, 18);
            switch (stage)
            {
                case Stage.Title: DrawTitle(p); break;
                case Stage.Login: DrawLogin(p); break;
                case Stage.Slots: DrawSlots(p); break;
                case Stage.NewChar: DrawNewChar(p); break;
            }
            // The status covers the panel's last 70 pixels, so each stage keeps its controls above
            // y 720.
            if (status.Length > 0) Gui.Para(new Rect(p.x + 30, p.yMax - 70, p.width - 60, 60), status, 16, Gui.Danger);
        }

        void DrawTitle(Rect p)
        {
            float x = p.x + 60, w = p.width - 120, y = p.y + 60;
            if (Gui.Button(new Rect(x, y, w, 60), "Jogar", Gui.Accent * 0.8f, 24)) { status = ""; stage = Stage.Slots; }
            // The focus target is the name that DrawLogin gives the user field through
            // SetNextControlName.
            if (Gui.Button(new Rect(x, y + 76, w, 60), "Jogar online", Gui.PanelLight, 22)) { status = ""; stage = Stage.Login; GUI.FocusControl("User"); }
            if (Gui.Button(new Rect(x, y + 152, w, 60), "Sair", Gui.PanelLight, 22)) Application.Quit();
        }

        void DrawLogin(Rect p)
        {
            float x = p.x + 40, w = p.width - 80, y = p.y + 30;
            Gui.Text(new Rect(x, y, w, 24), "Servidor", 16, Gui.GlassSub);
            server = Gui.Field(new Rect(x, y + 26, w, 44), server, 64, false, "Server");
            Gui.Text(new Rect(x, y + 82, w, 24), "Usuário", 16, Gui.GlassSub);
            GUI.SetNextControlName("User");
            user = Gui.Field(new Rect(x, y + 108, w, 44), user, 20, false, "User");
            Gui.Text(new Rect(x, y + 164, w, 24), "Senha", 16, Gui.GlassSub);
            pass = Gui.Field(new Rect(x, y + 190, w, 44), pass, 32, true, "Pass");
            var net = WorldNet.I;
            // While a connection is pending, the buttons are not drawn, so a second Connect cannot
            // start before the first one answers.
            if (net != null && net.Connecting) { Gui.Text(new Rect(x, y + 260, w, 30), "Conectando...", 18, Color.white, TextAnchor.MiddleCenter, 2); return; }
            if (Gui.Button(new Rect(x, y + 256, w / 2f - 6, 52), "Entrar", Gui.Accent * 0.8f, 20)) Login(false);
            if (Gui.Button(new Rect(x + w / 2f + 6, y + 256, w / 2f - 6, 52), "Criar conta", Gui.PanelLight, 20)) Login(true);
            if (Gui.Button(new Rect(x, y + 320, w, 48), "Voltar", Gui.PanelLight, 18)) { status = ""; stage = Stage.Title; }
        }

        void Login(bool register)
        {
            // The user name is checked trimmed but the password as typed, so a password made only
            // of spaces passes.
            if (user.Trim().Length == 0 || pass.Length == 0) { status = "Digite o usuário e a senha."; return; }
            status = "";
            // The trimmed address is saved before connecting, so it is kept even when the login
            // fails.
            WorldNet.SavedServer = server.Trim();
            WorldNet.Ensure().Connect(server.Trim(), user.Trim(), pass, register, err =>
            {
                // On an error the stage stays Login and shows the message; only success moves on
                // to the slots.
                if (err != null) { status = err; return; }
                stage = Stage.Slots;
            });
        }

        void DrawSlots(Rect p)
        {
            float x = p.x + 40, w = p.width - 80, y = p.y + 24;
            Gui.Text(new Rect(x, y, w, 30), WorldNet.Online ? "Seus personagens (online)" : "Seus personagens", 20, Color.white, TextAnchor.MiddleCenter, 2);
            for (int i = 0; i < Slots; i++)
            {
                // A null save marks an empty slot, which offers a new character instead of play
                // and delete.
                var s = WorldSave.Peek(i);
                string label = s != null ? s.charName + "  -  Nível " + s.level : "Novo personagem (espaço " + (i + 1) + ")";
                // Row i sits at y + 46 + 70i, so slot 3 is at y + 256 and Back at y + 336. Delete
                // is checked first, and continue skips that row's main button for the frame. In
                // filled rows the main button is 120 narrower, which leaves a 10-pixel gap.
                if (s != null && Gui.Button(new Rect(x + w - 110, y + 46 + i * 70, 110, 60), "Apagar", Gui.Danger * 0.8f, 18)) { WorldSave.Delete(i); continue; }
                if (!Gui.Button(new Rect(x, y + 46 + i * 70, s != null ? w - 120 : w, 60), label, s != null ? Gui.PanelLight : new Color(0.15f, 0.3f, 0.2f, 0.95f), 20)) continue;
                if (s != null) Play(i);
                else { newSlot = i; newName = ""; status = ""; stage = Stage.NewChar; GUI.FocusControl("CharName"); }
            }
            if (Gui.Button(new Rect(x, y + 46 + Slots * 70 + 10, w, 48), "Voltar", Gui.PanelLight, 18)) { status = ""; stage = Stage.Title; }
        }

        void DrawNewChar(Rect p)
        {
            float x = p.x + 40, w = p.width - 80, y = p.y + 40;
            Gui.Text(new Rect(x, y, w, 30), "Novo personagem", 22, Color.white, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(x, y + 50, w, 24), "Nome", 16, Gui.GlassSub);
            GUI.SetNextControlName("CharName");
            newName = Gui.Field(new Rect(x, y + 76, w, 44), newName, 16, false, "CharName");
            if (Gui.Button(new Rect(x, y + 140, w, 56), "Criar", Gui.Accent * 0.8f, 22))
            {
                string n = newName.Trim();
                // A blank name stops here with a message and creates nothing.
                if (n.Length == 0) { status = "Digite um nome."; return; }
                CreateCharacter(newSlot, n);
                // Play follows at once, so a new character enters the world without going back to
                // the slot list.
                Play(newSlot);
            }
            if (Gui.Button(new Rect(x, y + 210, w, 48), "Voltar", Gui.PanelLight, 18)) { status = ""; stage = Stage.Slots; }
        }

        /// <summary>A new save in the slot: the name and the profile's look.</summary>
        public static void CreateCharacter(int slot, string name)
        {
            // Slot is set before Current is read, so the name and look go into the save that
            // Current gives for this slot, and Save then stores it.
            WorldSave.Slot = slot;
            var s = WorldSave.Current;
            s.charName = name;
            s.look = Profile.Current.look;
            WorldSave.Save();
        }

        /// <summary>Enters the world with the slot's character; leaving it brings the title back.</summary>
        public WorldMode Play(int slot)
        {
            WorldSave.Slot = slot;
            status = "";
            stage = Stage.Hidden;
            ShowScenery(false);
            var world = new GameObject("Mundo").AddComponent<WorldMode>();
            // When the world exits with arena true, the arena menu opens first, and its close
            // callback restores the slots and the scenery; otherwise they come back at once.
            world.onExit = arena =>
            {
                if (arena) { ArenaMenu.Open(() => { stage = Stage.Slots; ShowScenery(true); }); return; }
                stage = Stage.Slots;
                ShowScenery(true);
            };
            world.Begin();
            return world;
        }
    }
}

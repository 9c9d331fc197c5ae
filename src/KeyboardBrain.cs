using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The local player's brain: WASD moves relative to the camera, the mouse aims (the camera's
    /// forward in third person), left button attacks, Q and E use the skills, R the ultimate,
    /// Shift dodges and Space jumps. The arena's second local player (second) walks with the
    /// arrows and aims where it faces: right Ctrl attacks, comma and period use the skills, slash
    /// the ultimate, right Shift dodges and Enter jumps.
    /// </summary>
    public class KeyboardBrain : IFighterBrain
    {
        /// <summary>Runs forward on its own until toggled off or stopped by the world.</summary>
        public static bool AutoRun;
        /// <summary>Until this unscaled time the mouse does not attack (clicks meant for tools).</summary>
        public static float MouseBlockUntil;
        public static bool ThirdPerson;
        public bool second;

        public FighterCommand Tick(Fighter f)
        {
            var cmd = new FighterCommand();
            // The world's menus, panels and chat take the keys and the mouse.
            if (WorldMode.Active && WorldMode.I.InputLocked) { cmd.aim = f.facing; return cmd; }
            var cam = Camera.main;
            Vector3 fwd = cam != null ? Combat.Flat(cam.transform.forward) : Vector3.forward;
            fwd = fwd.sqrMagnitude > 0.001f ? fwd.normalized : Vector3.forward;
            var right = Vector3.Cross(Vector3.up, fwd);
            Vector2 k = InputUtil.WASD(second);
            if (k.sqrMagnitude < 0.01f && AutoRun && !second) k = Vector2.up;
            cmd.move = fwd * k.y + right * k.x;
            if (second)
            {
                cmd.aim = f.facing;
                cmd.basic = InputUtil.KeyHeld(KeyCode.RightControl);
                cmd.skill1 = InputUtil.KeyDown(KeyCode.Comma);
                cmd.skill2 = InputUtil.KeyDown(KeyCode.Period);
                cmd.ult = InputUtil.KeyDown(KeyCode.Slash);
                cmd.dodge = InputUtil.KeyDown(KeyCode.RightShift);
                cmd.jump = InputUtil.KeyDown(KeyCode.Return);
                return cmd;
            }

            cmd.aim = ThirdPerson || cam == null ? fwd : MouseAim(cam, f);
            bool mouseFree = Time.unscaledTime >= MouseBlockUntil;
            cmd.basic = mouseFree && InputUtil.MouseHeld(0);
            cmd.skill1 = InputUtil.KeyDown(KeyCode.Q);
            cmd.skill2 = InputUtil.KeyDown(KeyCode.E);
            cmd.ult = InputUtil.KeyDown(KeyCode.R);
            cmd.dodge = InputUtil.KeyDown(KeyCode.LeftShift);
            cmd.jump = InputUtil.KeyDown(KeyCode.Space);
            return cmd;
        }

        // Where the mouse ray meets the fighter's own height, flattened; its facing if it misses.
        static Vector3 MouseAim(Camera cam, Fighter f)
        {
            var m = InputUtil.MousePos();
            var ray = cam.ScreenPointToRay(new Vector3(m.x, m.y, 0f));
            var pos = f.transform.position + Vector3.up;
            if (Mathf.Abs(ray.direction.y) < 0.001f) return f.facing;
            float t = (pos.y - ray.origin.y) / ray.direction.y;
            if (t <= 0f) return f.facing;
            var to = Combat.Flat(ray.origin + ray.direction * t - pos);
            return to.sqrMagnitude > 0.01f ? to.normalized : f.facing;
        }
    }
}

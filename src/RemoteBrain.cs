using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Turns a peer's input into a FighterCommand for this client's simulation.
    /// buttons holds bits for basic attack, skill 1, skill 2, ultimate, dodge and jump. Each press is stamped
    /// with its time and fires if it arrived under 0.35 s ago (so a press between Ticks is not lost).
    /// </summary>
    public class RemoteBrain : IFighterBrain
    {
        public Vector3 move, aim;
        public bool basicHeld;
        float skill1T, skill2T, ultT, dodgeT, jumpT;

        public void Receive(Vector3 move, Vector3 aim, byte buttons)
        {
            // Clamped so remote movement input never exceeds unit length.
            this.move = Vector3.ClampMagnitude(move, 1f);
            this.aim = aim;
            // The basic attack is held state, not latched, so it follows the latest packet.
            basicHeld = (buttons & 1) != 0;
            float now = Time.unscaledTime;
            if ((buttons & 2) != 0) skill1T = now;
            if ((buttons & 4) != 0) skill2T = now;
            if ((buttons & 8) != 0) ultT = now;
            if ((buttons & 16) != 0) dodgeT = now;
            if ((buttons & 32) != 0) jumpT = now;
        }

        static bool Take(ref float t)
        {
            // Zero means nothing pending, since every stamp is reset to zero once taken.
            if (t <= 0f) return false;
            // A press counts only if under 0.35 s old, so a stale press never fires late; the
            // stamp is cleared either way, so each press fires at most once.
            bool fire = (Time.unscaledTime - t) < 0.35f;
            t = 0f;
            return fire;
        }

        public FighterCommand Tick(Fighter self)
        {
            return new FighterCommand
            {
                move = move, aim = aim, basic = basicHeld,
                skill1 = Take(ref skill1T), skill2 = Take(ref skill2T), ult = Take(ref ultT),
                dodge = Take(ref dodgeT), jump = Take(ref jumpT),
            };
        }
    }
}

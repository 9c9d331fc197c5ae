using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Peer의 입력을 받아 자기 시뮬레이션에서 FighterCommand를 만든다.
    /// buttons는 기본공격/스킬1/스킬2/궁극기/회피/점프 비트. 버튼 상태는 상승 시각을 기록해 '0.35초 안에 들어왔으면 발사'로 해석
    /// (Tick 간 입력 누락 방지).
    /// </summary>
    public class RemoteBrain : IFighterBrain
    {
        public Vector3 move, aim;
        public bool basicHeld;
        float s1, s2, ultT, dodgeT, jumpT;

        public void Receive(Vector3 move, Vector3 aim, byte buttons)
        {
            // Clamped so remote movement input never exceeds unit length.
            this.move = Vector3.ClampMagnitude(move, 1f);
            this.aim = aim;
            // The basic attack is held state, not latched, so it follows the latest packet.
            basicHeld = (buttons & 1) != 0;
            float now = Time.unscaledTime;
            if ((buttons & 2) != 0) s1 = now;
            if ((buttons & 4) != 0) s2 = now;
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
                skill1 = Take(ref s1), skill2 = Take(ref s2), ult = Take(ref ultT),
                dodge = Take(ref dodgeT), jump = Take(ref jumpT),
            };
        }
    }
}

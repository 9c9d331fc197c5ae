/*
 * Plays emotes by posing the player each frame and seats the player on world seats. StartEmote
 * only records the emote index and resets its clock; UpdateEmote then drives the arms and torso
 * from a sine of that clock, and StopEmote sets the index back to -1 and clears the pose. SitDown
 * and StandUp move the player on and off a Seat and keep its taken flag in step.
 */
using UnityEngine;

namespace SelvaNex
{
    // Emotes (keys 5-8) and sitting on the seats of the world.
    public partial class WorldMode : MonoBehaviour
    {
        void StartEmote(int e)
        {
            if (player == null || !player.IsAlive || onBoat || Riding || player.Busy) return;
            // While seated only emote 0 may start.
            if (player.sitting && e != 0) return;
            emote = e;
            emoteTime = 0f;
        }

        void StopEmote()
        {
            // -1 means no emote, so repeated calls do nothing.
            if (emote < 0) return;
            emote = -1;
            if (player != null) player.ClearPose();
        }

        // Poses the arms and torso of the running emote; moving or acting ends it.
        void UpdateEmote(float dt)
        {
            if (emote < 0 || player == null) return;
            // Stick input above 0.05 squared, about 0.22 in length, ends the emote.
            if (!player.IsAlive || player.Busy || Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f) { StopEmote(); return; }
            emoteTime += dt;
            // At 8 radians per second one sway takes about 0.79 seconds.
            float s = Mathf.Sin(emoteTime * 8f);
            switch (emote)
            {
                case 0: player.Pose(new Vector3(-160f, 0f, 20f + s * 25f), Vector3.zero, Vector3.zero, 14f); break;
                case 1: player.Pose(new Vector3(-120f + s * 40f, 0f, 30f), new Vector3(-120f - s * 40f, 0f, -30f), new Vector3(0f, s * 20f, s * 6f), 12f); break;
                case 2: player.Pose(new Vector3(-170f, 0f, 15f), new Vector3(-170f, 0f, -15f), new Vector3(-8f + s * 4f, 0f, 0f), 14f); break;
                default: player.Pose(new Vector3(-20f, 0f, 0f), new Vector3(-20f, 0f, 0f), new Vector3(35f, 0f, 0f), 8f); break;
            }
            // the wave and the bow end by themselves
            if ((emote == 0 || emote == 3) && emoteTime > 2.5f) StopEmote();
        }

        void SitDown(Seat s)
        {
            if (player == null || s.taken || player.sitting) return;
            StopEmote();
            // Marking the seat taken keeps a second sitter off it.
            sittingSeat = s; s.taken = true;
            player.sitting = true; player.sitHeight = s.height;
            player.Teleport(s.pos);
            player.facing = Quaternion.Euler(0f, s.yaw, 0f) * Vector3.forward;
            sitFrame = Time.frameCount;
        }

        /// <summary>Gets up from a seat; fx plays the little step off it.</summary>
        void StandUp(bool fx)
        {
            if (player == null || !player.sitting) return;
            player.sitting = false;
            if (sittingSeat != null)
            {
                sittingSeat.taken = false;
                // The player steps 0.8 forward along the seat's facing and 0.1 up.
                Vector3 fwd = Quaternion.Euler(0f, sittingSeat.yaw, 0f) * Vector3.forward;
                player.Teleport(sittingSeat.pos + fwd * 0.8f + Vector3.up * 0.1f);
                sittingSeat = null;
            }
            if (fx) Sfx.Play(Snd.Click, 0.4f, 0.8f);
        }
    }
}

/*
 * Sound effects Sfx.Play voices; the byte base lets events send one byte.
 */
namespace SelvaNex
{
    public enum Snd : byte
    {
        Click, Beep, Coin, Loot, Victory, Cheer, Blink, UltCharge, UltBoom, Explosion, Thunder, Splash, Land, Gong, Anvil, Shot, Rune, HeavyHit, Creak, WallSlam
    }
}

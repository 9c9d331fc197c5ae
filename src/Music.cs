/*
 * Music tracks Sfx.PlayMusic can loop; each value gets its own clip.
 */
namespace SelvaNex
{
    public enum Music
    {
        World, Forest, Desert, Ice, Swamp, Ruins, Sea, Sky, Tavern, Dungeon, Boss, Arena
    }
}

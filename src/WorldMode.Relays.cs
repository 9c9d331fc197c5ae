using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Messages of other players that reach the world's parts: veins, tombs, revives, party buffs.

        /// <summary>Another player mined the vein: it is gone here too until it regrows.</summary>
        void OnVeinTaken(BinaryReader r)
        {
            int i = r.ReadInt32();
            if (gen == null || i < 0 || i >= gen.veins.Count) return;
            veinRegrowAt[i] = Time.time + VeinRegrow;
            if (builtVeins.Contains(i)) RemoveVein(i);
        }

        /// <summary>A fallen player's tomb, re-announced while they wait for a revive.</summary>
        void OnTomb(uint from, BinaryReader r)
        {
            Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            string name = r.ReadString();
            if (!tombs.ContainsKey(from)) tombs[from] = BuildTomb(p, name);
        }

        void DropTomb(uint id)
        {
            if (!tombs.TryGetValue(id, out var t)) return;
            if (t.go != null) Destroy(t.go);
            tombs.Remove(id);
        }

        /// <summary>An ally held F at our tomb: we stand up where we fell.</summary>
        void OnRevived(uint from)
        {
            if (!dead || !canBeRevived || player == null) return;
            dead = false;
            canBeRevived = false;
            player.PuppetRevive();
            Fx.Pillar(player.transform.position, Color.white, 12f, 1.4f, 1f);
            Fx.Banner("REVIVIDO", NameIn(from) + " trouxe você de volta", Color.white, 2.4f);
        }

        /// <summary>A party member near us cast a party buff: it reaches us too.</summary>
        void OnSupport(uint from, BinaryReader r)
        {
            int i = r.ReadByte();
            Fighter caster = RemoteFighter(from);
            if (!partyIds.Contains(from) || caster == null || player == null || dead || i >= BuffSkills.Length) return;
            if ((caster.transform.position - player.transform.position).magnitude > 30f) return;
            AddBuff(BuffSkillKind[i], BuffSkillVal[i], BuffSkills[i].dur);
            SupportFx.BuffMark(player, BuffMarkStat[i], BuffSkillVal[i]);
        }
    }
}

using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Monstros compartilhados online: cada posto tem um dono que os simula
        // ------------------------------------------------------------------

        /// <summary>Offline every spot is ours; online the server names one owner per spot.</summary>
        bool SpotIsMine(int idx)
        {
            var net = WorldNet.I;
            if (!WorldNet.Online || gen == null) return true;
            if (net.spotRealm != gen.realm) return false;
            return net.spotOwners.TryGetValue(idx, out uint o) && o == net.MyId;
        }

        /// <summary>Tells the others in the world when the spot respawns, so all use the same timer.</summary>
        void ShareSpotTimer(int idx, float seconds)
        {
            if (!WorldNet.Online) return;
            var ms = new System.IO.MemoryStream();
            var w = new System.IO.BinaryWriter(ms);
            w.Write(BSpotTimer); w.Write((byte)gen.realm); w.Write(idx); w.Write(seconds);
            WorldNet.I.SendBroadcast(ms.ToArray());
        }

        /// <summary>A monster this client simulates gets a network id and is tied to its spot.</summary>
        void RegisterOwnedMob(Fighter m, int spot)
        {
            if (m == null) return;
            uint me = WorldNet.Online ? WorldNet.I.MyId : 0u;
            m.netId = (me << 16) ^ (++mobCounter & 0xFFFFu);
            ownedMobs[m.netId] = m;
            spotOfMob[m.netId] = spot;
        }

        void ForgetOwnedMob(Fighter f)
        {
            if (f == null) return;
            ownedMobs.Remove(f.netId);
            spotOfMob.Remove(f.netId);
            mobContrib.Remove(f.netId);
        }

        /// <summary>
        /// A monster we own died: everyone who hit it gets the kill (SMobKill), and it leaves the
        /// owned list.
        /// </summary>
        void OnSharedMobDied(Fighter victim)
        {
            if (victim == null || !ownedMobs.ContainsKey(victim.netId)) return;
            if (WorldNet.Online && mobContrib.TryGetValue(victim.netId, out var who))
            {
                var ms = new System.IO.MemoryStream();
                var w = new System.IO.BinaryWriter(ms);
                w.Write(SMobKill); w.Write(victim.monsterDef != null ? victim.monsterDef.id : 0); w.Write(victim.level);
                w.Write(victim.isBoss);
                w.Write(victim.transform.position.x); w.Write(victim.transform.position.y); w.Write(victim.transform.position.z);
                byte[] pl = ms.ToArray();
                foreach (uint id in who) if (id != WorldNet.I.MyId) WorldNet.I.SendRelay(id, pl);
            }
            ForgetOwnedMob(victim);
        }

        /// <summary>Removes every puppet of a monster that another client simulates.</summary>
        void ClearMobPuppets()
        {
            foreach (var kv in mobPuppets)
            {
                if (kv.Value.f == null) continue;
                fighters.Remove(kv.Value.f);
                Destroy(kv.Value.f.gameObject);
            }
            mobPuppets.Clear();
        }
    }
}

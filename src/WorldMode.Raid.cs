using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Raid: o portal do deserto leva à cripta de Morthak sob o mundo (RaidY). Da entrada
        // saem três alas, cada uma com duas salas, um desvio e a sala do seu carcereiro; a ala
        // norte segue ao salão do Necromante. Uma sala desperta quando o dono da raid entra
        // nela: online é o líder do grupo, e o grupo vê e fere os monstros dele.
        // ------------------------------------------------------------------

        float necroCd;   // Morthak's summon cooldown on the last frame: a rise means he cast it

        bool RaidLead => !WorldNet.Online || raidOwner == WorldNet.I.MyId;

        void EnterRaid()
        {
            if (player == null || inDungeon || !gen.hasRaid) return;
            raidOwner = !WorldNet.Online ? 0u : InParty ? partyLeader : WorldNet.I.MyId;
            raidOrigin = new Vector3(gen.raidEntrance.x, RaidY, gen.raidEntrance.z);
            OpenInstance(Zone.Ruins, raidOrigin, MonsterDefs.Get(MonsterDefs.NecroId).lvMax);
            inRaid = true;
            raidRooms.Clear(); linkFrom.Clear(); raidSummons.Clear();
            // the entrance; each wing: two rooms, a branch off the second, the warden's room
            AddRaidRoom(0, 0, 10, -1, null).entrance = true;
            int[] dx = { -1, 1, 0 }, dz = { 0, 0, 1 };
            RaidRoom prev = null;
            for (int w = 0; w < 3; w++)
            {
                prev = raidRooms[0];
                for (int s = 1; s <= 3; s++)
                {
                    prev = AddRaidRoom(dx[w] * s, dz[w] * s, s == 3 ? 14 : 10, w, prev);
                    if (s == 2) AddRaidRoom(dx[w] * 2 + dz[w], dz[w] * 2 - dx[w], 8, w, prev).branch = true;
                }
                prev.miniboss = true;
            }
            RaidRoom hall = AddRaidRoom(0, 4, 18, 2, prev);   // past the north warden
            hall.boss = true;
            raidBossHall = hall.center;
            Color floor = Color.Lerp(Zones.Fog[(int)dungeonZone], Color.black, 0.6f), wall = Color.Lerp(floor, Color.black, 0.4f);
            foreach (RaidRoom r in raidRooms)
            {
                Vector3 o = r.center - raidOrigin;
                VoxelFactory.Cube(dungeonRoot, o + new Vector3(0f, -0.5f, 0f), new Vector3(r.hw * 2f, 1f, r.hh * 2f), floor, false);
                for (int k = 0; k < 4; k++)
                    VoxelFactory.Cube(dungeonRoot, o + new Vector3((k % 2 * 2 - 1) * (r.hw - 1f), RWallH / 2f, (k / 2 * 2 - 1) * (r.hh - 1f)), new Vector3(2f, RWallH, 2f), wall, false);
                if (linkFrom[r.index] == null) continue;
                Vector3 a = linkFrom[r.index].center - raidOrigin;   // the corridor from the room it opens off
                VoxelFactory.Cube(dungeonRoot, (a + o) / 2f + new Vector3(0f, -0.5f, 0f), new Vector3(Mathf.Abs(o.x - a.x) + 4f, 1f, Mathf.Abs(o.z - a.z) + 4f), floor, false);
            }
            ArriveInstance(raidOrigin + new Vector3(0f, 0.2f, -6f), "Sair da raid", "CRIPTA DE MORTHAK", "três carcereiros guardam o Necromante");
        }

        RaidRoom AddRaidRoom(int x, int z, int half, int wing, RaidRoom from)
        {
            var r = new RaidRoom { hw = half, hh = half, wing = wing, index = raidRooms.Count, center = raidOrigin + new Vector3(x * RSlot, 0f, z * RSlot) };
            raidRooms.Add(r); linkFrom.Add(from);
            return r;
        }

        void UpdateRaid()
        {
            if (!RaidLead) return;
            Vector3 pp = player.transform.position;
            foreach (RaidRoom r in raidRooms)
                if (!r.active && !r.entrance && Mathf.Abs(pp.x - r.center.x) < r.hw && Mathf.Abs(pp.z - r.center.z) < r.hh) WakeRaidRoom(r);
            if (dungeonBoss == null || !dungeonBoss.IsAlive) return;
            // Morthak's Summon raises the fallen around him, up to four at a time
            float cd = dungeonBoss.weapon.cooldown[0];
            if (cd > necroCd)
            {
                raidSummons.RemoveAll(f => f == null || !f.IsAlive);
                for (int k = raidSummons.Count; k < 4; k++)
                    raidSummons.Add(RaidMob(k % 2 == 0 ? MonsterDefs.GhoulId : MonsterDefs.CryptGuardId, dungeonBoss.transform.position + Quaternion.Euler(0f, k * 90f, 0f) * Vector3.forward * 4f));
            }
            necroCd = cd;
        }

        void WakeRaidRoom(RaidRoom r)
        {
            r.active = true;
            if (r.boss) { WakeBoss(RaidMob(MonsterDefs.NecroId, raidBossHall), "o Necromante despertou!", true); return; }
            if (r.miniboss) { WakeBoss(RaidMob(new[] { MonsterDefs.BoneWardenId, MonsterDefs.AbominationBossId, MonsterDefs.WailQueenId }[r.wing], r.center), "um carcereiro da cripta despertou!", false); return; }
            if (r.branch) RaidMob(MonsterDefs.AbominationId, r.center);
            int[] pool = { MonsterDefs.CryptGuardId, MonsterDefs.CryptArcherId, MonsterDefs.GhoulId, MonsterDefs.RotterId, MonsterDefs.WraithId };
            for (int k = 0; k < 4; k++) RaidMob(pool[rng.Next(pool.Length)], r.center + new Vector3(k % 2 * 5f - 2.5f, 0f, k / 2 * 5f - 2.5f));
        }

        Fighter RaidMob(int id, Vector3 p)
        {
            MonsterDef d = MonsterDefs.Get(id);
            Fighter f = SpawnDungeonMob(d, d.lvMax, p + new Vector3(0f, 0.15f, 0f));
            RegisterOwnedMob(f, -1);   // online the party sees it through the owner's mob messages
            return f;
        }
    }
}

/*
 * Keeps monsters in step between clients in an online world. UpdateMobsNet runs each frame. It
 * re-claims nearby spawn spots, broadcasts the monsters this client owns, and turns life lost by
 * puppets of other owners into hit reports relayed to the owner. OnMobsBroadcast creates or
 * refreshes those puppets and stores their life in puppetHp, which UpdateMobsNet compares against
 * to find our damage. OnMobMessage applies relayed hits to owned monsters and pays kill rewards,
 * using puppetDeaths to skip kills that were already paid here. OnSpotTimer sets a spot's respawn
 * time to the one another client shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Life of each puppet as last set by its owner (or by our own hits since then).
        readonly Dictionary<uint, float> puppetHp = new Dictionary<uint, float>();
        // Puppets that our own hit finished: OnDied already paid the kill, so the owner's SMobKill must not pay it again.
        readonly List<KeyValuePair<int, float>> puppetDeaths = new List<KeyValuePair<int, float>>();

        /// <summary>
        /// Online monsters: we claim the spots around us (the server names one owner per spot),
        /// send the monsters we simulate to everyone, report our hits on the others' monsters
        /// and drop the puppets whose owner went quiet.
        /// </summary>
        void UpdateMobsNet()
        {
            // Unscaled time keeps the network timers running even when Time.timeScale is slowed or
            // zero.
            var net = WorldNet.I;
            float dt = Time.unscaledDeltaTime;
            if (player != null)
            {
                claimTimer -= dt;
                if (claimTimer <= 0f)
                {
                    // Claims are resent every 2 seconds for the spots within 130 units of the
                    // player. SpotsNear fills claimNear, which is copied into claimList before
                    // sending.
                    claimTimer = 2f;
                    gen.SpotsNear(player.transform.position, 130f, claimNear);
                    claimList.Clear();
                    claimList.AddRange(claimNear);
                    net.SendClaims(gen.realm, claimList);
                }
            }
            mobSendTimer -= dt;
            if (mobSendTimer <= 0f && ownedMobs.Count > 0)
            {
                // This gives eight monster updates a second. The list is filtered before the
                // payload is written, so the count written always matches the entries that follow
                // it.
                mobSendTimer = 0.125f;
                var list = new List<Fighter>();
                foreach (Fighter m in ownedMobs.Values) if (m != null) list.Add(m);
                int realm = gen.realm;
                net.SendBroadcast(Payload(BMobs, w =>
                {
                    // Record layout: a realm byte and an int count, then for each monster a uint
                    // id, an int def id (0 with no def), a short level, three position floats, a
                    // yaw, an hp fraction and an alive flag. OnMobsBroadcast reads fields in
                    // exactly this order.
                    w.Write((byte)realm);
                    w.Write(list.Count);
                    foreach (Fighter m in list)
                    {
                        Vector3 p = m.transform.position;
                        w.Write(m.netId);
                        w.Write(m.monsterDef != null ? m.monsterDef.id : 0);
                        w.Write((short)m.level);
                        w.Write(p.x); w.Write(p.y); w.Write(p.z);
                        // A facing with squared length at or below 0.001 falls back to forward, so
                        // LookRotation never gets a zero vector; that case sends a yaw of 0.
                        w.Write(Quaternion.LookRotation(m.facing.sqrMagnitude > 1e-3f ? m.facing : Vector3.forward).eulerAngles.y);
                        w.Write(m.HpFrac);
                        w.Write(m.IsAlive);
                    }
                }));
            }
            List<uint> gone = null;
            foreach (var kv in mobPuppets)
            {
                Fighter f = kv.Value.f;
                // A puppet is dropped when its fighter is gone or no broadcast refreshed it for
                // over 2 seconds. Ids are collected first because the dictionary can't change
                // while it is enumerated.
                if (f == null || Time.unscaledTime - kv.Value.seen > 2f) { (gone ??= new List<uint>()).Add(kv.Key); continue; }
                // Our hits land on the puppet first; the owner gets the damage and keeps the real life.
                if (puppetHp.TryGetValue(kv.Key, out float was) && f.hp < was - 0.01f)
                {
                    // Example: the owner last set the puppet to 80 and our hit left it at 65. That
                    // sends 15 damage and stores 65, so the same loss is not reported twice. The
                    // 0.01 margin ignores float noise.
                    float dmg = was - f.hp;
                    puppetHp[kv.Key] = f.hp;
                    uint id = kv.Key;
                    net.SendRelay(kv.Value.owner, Payload(SMobHit, w => { w.Write(id); w.Write(dmg); }));
                    // The kill is remembered by def id and time, so the owner's later SMobKill for
                    // that monster type pays nothing.
                    if (f.hp <= 0f && f.monsterDef != null) puppetDeaths.Add(new KeyValuePair<int, float>(f.monsterDef.id, Time.unscaledTime));
                }
            }
            if (gone != null)
                foreach (uint id in gone)
                {
                    // Removal clears the fighter from fighters and destroys its object, then drops
                    // both map entries.
                    Fighter f = mobPuppets[id].f;
                    if (f != null) { fighters.Remove(f); Destroy(f.gameObject); }
                    mobPuppets.Remove(id);
                    puppetHp.Remove(id);
                }
            // Records older than 5 seconds expire, so an SMobKill arriving later is paid normally.
            puppetDeaths.RemoveAll(kv => Time.unscaledTime - kv.Value > 5f);
        }

        /// <summary>The monsters that another client simulates, shown here as puppets.</summary>
        void OnMobsBroadcast(uint from, BinaryReader r)
        {
            // Every record is read in full before any skip, so the reader stays aligned on the
            // next record.
            int realm = r.ReadByte();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                uint id = r.ReadUInt32();
                int def = r.ReadInt32();
                int level = r.ReadInt16();
                Vector3 pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                float yaw = r.ReadSingle(), hpFrac = r.ReadSingle();
                bool alive = r.ReadBoolean();
                // Records are ignored for another realm, in the sky, while loading, or for ids
                // this client owns itself.
                if (gen == null || realm != gen.realm || inSky || loading || ownedMobs.ContainsKey(id)) continue;
                if (!mobPuppets.TryGetValue(id, out var mp))
                {
                    // A record that arrives already dead never creates a new puppet.
                    if (!alive) continue;
                    Fighter f = SpawnMonster(MonsterDefs.Get(def), level, pos, pos);
                    f.remoteMob = true;
                    f.netId = id;
                    f.SetupPuppet();
                    mp = new MobPuppet { f = f, owner = from };
                    mobPuppets[id] = mp;
                }
                // seen is refreshed even for a dead puppet, so it stays until its owner stops
                // broadcasting it.
                mp.seen = Time.unscaledTime;
                if (mp.f == null || !mp.f.IsAlive) continue;
                // Life travels as a fraction of this client's maxHp; 0.4 of 250 gives 100.
                // puppetHp is set after ApplyNet, so the next comparison starts from the owner's
                // value.
                float hp = hpFrac * mp.f.maxHp;
                mp.f.ApplyNet(pos, yaw, Vector3.zero, 0f, true, false, false, Vector3.zero, Vector3.zero, Vector3.zero, hp, 0f, 0f, 0f, 0f, alive);
                puppetHp[id] = mp.f.hp;
            }
        }

        /// <summary>Messages of the shared monsters between their owner and the other players.</summary>
        void OnMobMessage(uint from, byte kind, BinaryReader r)
        {
            switch (kind)
            {
                case SMobHit:
                {
                    // Hits count only on live monsters this client owns. The sender joins
                    // mobContrib so OnSharedMobDied relays the kill to them, and damage is clamped
                    // to 0–2000.
                    uint id = r.ReadUInt32();
                    float dmg = r.ReadSingle();
                    if (!ownedMobs.TryGetValue(id, out Fighter m) || m == null || !m.IsAlive) break;
                    if (!mobContrib.TryGetValue(id, out var who)) mobContrib[id] = who = new HashSet<uint>();
                    who.Add(from);
                    Fighter att = RemoteFighter(from);
                    m.TakeHit(new HitInfo { attacker = att, damage = Mathf.Clamp(dmg, 0f, 2000f), fxColor = Color.white });
                    break;
                }
                case SMobKill:
                {
                    // Fields are read in the order OnSharedMobDied writes them: def, level, boss
                    // flag and position.
                    int def = r.ReadInt32(), level = r.ReadInt32();
                    bool boss = r.ReadBoolean();
                    Vector3 pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    // A recent local kill of the same def consumes one record and cancels this
                    // reward, since OnDied already paid it.
                    int k = puppetDeaths.FindIndex(kv => kv.Key == def);
                    if (k >= 0) { puppetDeaths.RemoveAt(k); break; }
                    // Otherwise the kill pays only if our player is alive and within 45 units of
                    // where the monster died.
                    if (player == null || !player.IsAlive || (player.transform.position - pos).magnitude > 45f) break;
                    RewardKill(MonsterDefs.Get(def), level, boss, pos);
                    break;
                }
            }
        }

        void OnSpotTimer(BinaryReader r)
        {
            int realm = r.ReadByte(), idx = r.ReadInt32();
            float seconds = r.ReadSingle();
            // Out-of-range indices and other realms are ignored. respawnAt uses scaled Time.time,
            // unlike the network timers.
            if (gen == null || realm != gen.realm || idx < 0 || idx >= gen.spawns.Count) return;
            gen.spawns[idx].respawnAt = Time.time + seconds;
        }
    }
}

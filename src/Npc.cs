using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>A talking character of the world: idles, turns to the player, bards strum.</summary>
    public class Npc : MonoBehaviour
    {
        public string npcName, role;
        public CharacterModel model;
        // keeps the facing that its builder gave it
        public bool fixedFacing;
        // plays the lute instead of idling
        public bool bard;
        // replaces the idle animation: (npc, phase)
        public Action<Npc, float> custom;

        float phase;

        void Start()
        {
            phase = UnityEngine.Random.value * 10f;
        }

        void Update()
        {
            if (model == null) return;
            phase += Time.deltaTime;
            if (custom != null) { custom(this, phase); return; }
            float breathe = Mathf.Sin(phase * 2f);
            model.torso.localRotation = Quaternion.Euler(2f + breathe, 0, 0);
            if (bard)
            {
                // strumming arm, lute held in the left hand
                model.armL.localRotation = Quaternion.Euler(-60f, 0, 20f);
                model.armR.localRotation = Quaternion.Euler(-45f + Mathf.Sin(phase * 9f) * 12f, 0, -25f);
            }
            else
            {
                model.armL.localRotation = Quaternion.Euler(breathe * 3f, 0, -4f);
                model.armR.localRotation = Quaternion.Euler(-breathe * 3f, 0, 4f);
            }
            if (fixedFacing) return;
            var w = WorldMode.I;
            if (w == null || w.player == null) return;
            Vector3 d = w.player.transform.position - transform.position; d.y = 0;
            if (d.sqrMagnitude > 0.01f && d.sqrMagnitude < 100f)
                model.root.rotation = Quaternion.Slerp(model.root.rotation, Quaternion.LookRotation(d.normalized), Time.deltaTime * 4f);
        }
    }
}

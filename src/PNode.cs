/*
 * Holds data for one node of a graph laid out in 2D: its kind, group, level requirement, stat
 * entries and ids of linked nodes.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex
{
    public class PNode
    {
        public int id;
        public Vector2 pos;
        public PNodeKind kind;
        public string name;
        public int group;
        public int reqWeaponLevel;
        public readonly List<PStat> stats = new();
        public readonly List<float> vals = new();
        public readonly List<int> links = new();
        /// <summary>
        /// These default to -1 when the node carries no weapon, skill or buff.
        /// </summary>
        public int weapon = -1, skill = -1, buff = -1;
        public bool weaponRoot;
        public string desc;
    }
}

using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Vectors and colours in the effect events: written as plain floats, read back in the same order.</summary>
    public static class BinExt
    {
        public static BinaryWriter Write(this BinaryWriter w, Vector3 v)
        {
            w.Write(v.x); w.Write(v.y); w.Write(v.z);
            return w;
        }
        public static BinaryWriter Write(this BinaryWriter w, Color c)
        {
            w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a);
            return w;
        }
        public static Vector3 V3(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        public static Color Col(BinaryReader r) { return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
    }
}

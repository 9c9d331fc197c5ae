using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>O mundo salvo de um personagem (um por slot).</summary>
    [Serializable]
    public class WorldSave
    {
    }
}

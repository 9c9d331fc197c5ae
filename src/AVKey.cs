using UnityEngine;

namespace SelvaNex
{
    public static class AVKey
    {
    }
}

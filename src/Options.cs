using UnityEngine;

namespace SelvaNex
{
    public static class Options
    {
    }
}

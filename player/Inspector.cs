// The inspector values the jobs need, in their plainest form (what the editor's scene would hold).
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    static class Inspector
    {
        public static void Apply()
        {
        }
    }
}

// Stand-in only (not Unity API): sends Unity's component messages (Awake, OnEnable, OnDisable) when
// a component is added, a GameObject is (de)activated or a Behaviour is (dis)abled.
using System;

namespace UnityEngine.StandIn
{
    public static class Messages
    {
        internal static void Added(Component component)
        {
            if (component is Behaviour)
            {
                throw new NotImplementedException("[2/8]");
            }
        }

        internal static void ActiveChanged(GameObject gameObject)
        {
            throw new NotImplementedException("[2/8]");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            throw new NotImplementedException("[2/8]");
        }
    }
}

// Stand-in for UniVRM's look-at (VRM, outside library, not rebuilt here): the head marker, the eye
// bone applyer with the horizontal ranges the SDK sets, and the calls around an iris change.
using System;
using UnityEngine;

namespace VRM
{
    public class VRMLookAtHead : MonoBehaviour
    {
    }

    public class VRMLookAtBoneApplyer : MonoBehaviour
    {
        public CurveMapper HorizontalOuter = new CurveMapper();
        public CurveMapper HorizontalInner = new CurveMapper();

        // Called before the SDK moves the eye transforms (iris distance) ...
        public void BeforeChange()
        {
            throw new NotImplementedException("[8/8]");
        }

        // ... and after it has moved them and set the horizontal ranges.
        public void AfterChange()
        {
            throw new NotImplementedException("[8/8]");
        }
    }

    // Maps a look-at angle to an eye-bone angle; CurveYRangeDegree is the output range in degrees.
    [Serializable]
    public class CurveMapper
    {
        public float CurveYRangeDegree;
    }
}

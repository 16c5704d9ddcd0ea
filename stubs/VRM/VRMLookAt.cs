// Stand-in for UniVRM's look-at (VRM, outside library, not rebuilt here): the head marker, the eye
// bone applyer with the horizontal ranges the SDK sets, and the calls around an iris change.
using System;
using System.Linq;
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

        Quaternion[] rest = new Quaternion[0];

        // Called before the SDK moves the eye transforms (iris distance): the eyes go back to their rest rotation ...
        public void BeforeChange()
        {
            var eyes = Eyes();
            for (int i = 0; i < eyes.Length && i < rest.Length; i++)
            {
                eyes[i].localRotation = rest[i];
            }
        }

        // ... and after: the eyes' pose now is the rest the look-at turns them from.
        public void AfterChange() => rest = Array.ConvertAll(Eyes(), eye => eye.localRotation);

        // The humanoid's eye bones, once its avatar is built.
        Transform[] Eyes() => new[] { HumanBodyBones.LeftEye, HumanBodyBones.RightEye }.Select(GetComponent<Animator>().GetBoneTransform).Where(eye => eye != null).ToArray();
    }

    // Maps a look-at angle to an eye-bone angle; CurveYRangeDegree is the output range in degrees.
    [Serializable]
    public class CurveMapper
    {
        public float CurveYRangeDegree;
    }
}

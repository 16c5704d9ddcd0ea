// Stand-in for Cinemachine (outside library, not rebuilt here): the virtual camera component with the
// members this project calls, as plain data.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform LookAt { get; set; }
        public Transform Follow { get; set; }
    }
}

/*
 * Singleton whose AdjustCamera places the assigned camera at a clothing item's stored Position and
 * Euler Rotation; the last instance to wake becomes Instance.
 */
using UnityEngine;

public class VirtualCameraForScreenshot : MonoBehaviour
{
    public Camera camera;
    static VirtualCameraForScreenshot m_Instance;
    public static VirtualCameraForScreenshot Instance { get { return m_Instance; } }

    void Awake()
    {
        m_Instance = this;
    }
    public void AdjustCamera(ClothesInfo menuData)
    {
        camera.transform.position = menuData.Position;
        camera.transform.rotation= Quaternion.Euler(menuData.Rotation);
    }
}

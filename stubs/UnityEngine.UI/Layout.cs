// Stand-in for UnityEngine.UI Mask, CanvasScaler and GridLayoutGroup (Unity UI package, not rebuilt
// here): their plain settings; masking, canvas scaling and the layout pass are the engine's and not done.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public class GridLayoutGroup : UIBehaviour
    {
    }
}

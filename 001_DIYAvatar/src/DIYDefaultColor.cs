/*
 * Stores a default lit and shade color for one part type. ApplyDefaultColor looks up that part's
 * entity in the given editor root and, only when it is a DIYEntityColor, sets both colors and
 * applies them; any other entity type, or none, is skipped without error.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DIYAvatar
{
    [System.Serializable]
    public class DIYColorGroup
    {
        public Color32 litColor;
        public Color32 shadeColor;
    }

    /**
     * 设置动态模型默认颜色
     */
    public class DIYDefaultColor : MonoBehaviour
    {
        [SerializeField] private DIYPartType m_partType;

        [SerializeField] private Color32 m_litColor;

        [SerializeField] private Color32 m_shadeColor;

        public DIYPartType PartType {
            get => m_partType;
            set => m_partType = value;
        }

        public Color32 LitColor {
            get => m_litColor;
            set => m_litColor = value;
        }

        public Color32 ShadeColor {
            get => m_shadeColor;
            set => m_shadeColor = value;
        }

        public void ApplyDefaultColor(DIYEditorRoot editorRoot)
        {
            DIYEntityColor entity = editorRoot.GetEntity(PartType) as DIYEntityColor;

            if (entity != null)
            {
                entity.SetColor(LitColor, ShadeColor);
                entity.Apply(true, null);
            }
        }
    }
}

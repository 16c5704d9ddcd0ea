/*
 * Keeps a DIYCharacter built from a serialized avatar data string so it can run outside the
 * editor. Start generates it when IsAuto is set. Update compares the string's hash every frame, so
 * new data assigned through the property or the serialized field rebuilds the character. Each
 * rebuild destroys the previous character and asks DIYManager to generate a new one. The callback
 * then picks an animator controller by the character's sex, applies the layer, optionally
 * optimizes, and parents the character here.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace DIYAvatar
{
    /// <summary>
    /// Per-sex override: the controller to assign and a trigger fired one frame after assignment.
    /// </summary>
    [Serializable]
    public class DIYAvatarCustomAnimator
    {
        public DIYSexType Gender;
        public RuntimeAnimatorController Animator;
        public string Trigger;
    }

    /**
     * 线上角色为编辑好的实例
     * 作用：让角色脱离编辑器环境运行
     */
    public class DIYCharacterSource : MonoBehaviour
    {
        /// <summary>
        /// True builds the character on this GameObject; false builds it elsewhere and parents it
        /// here with its local pose kept.
        /// </summary>
        public bool AttachCurrentGameObject = true;
        //编辑器换装自动生成
        [SerializeField] private bool m_isAuto = true;

        //generate后的角色是否需要optimize
        [SerializeField] private bool m_needOptimize = true;

        //角色动画
        [SerializeField] private RuntimeAnimatorController m_characterAnimatorController;
        
        public List<DIYAvatarCustomAnimator> CustomAnimatorList = new List<DIYAvatarCustomAnimator>();


        //生成的角色
        private DIYCharacter m_character;

        //角色数据，包含了角色data的json数据
        [SerializeField] private string m_avatarStringData;
        /// <summary>
        /// Hash of the last processed string. Start records it even when IsAuto is off, so existing
        /// data is not built until it changes.
        /// </summary>
        private int m_avatarStringHash;


        [SerializeField] private int m_layer;

        public bool IsAuto {
            get => m_isAuto;
            set => m_isAuto = value;
        }

        public RuntimeAnimatorController CharacterAnimatorController {
            get => m_characterAnimatorController; 
            set => m_characterAnimatorController = value; 
        }

        public DIYCharacter Character {
            get => m_character;
            set => m_character = value;
        }

        /// <summary>
        /// Generates immediately and updates the hash, so Update does not rebuild again for the
        /// same string.
        /// </summary>
        public string AvatarStringData {
            get => m_avatarStringData;
            set {
                m_avatarStringData = value;
                OnAvatarStringChanged();
            }
        }

        public bool NeedOptimize {
            get => m_needOptimize;
            set => m_needOptimize = value;
        }

        //层级
        public int Layer {
            get => m_layer;
            set => m_layer = value;
        }

        private void Start()
        {
            if (IsAuto)
            {
                OnAvatarStringChanged(); //生成
            }

            //记录
            m_avatarStringHash = m_avatarStringData?.GetHashCode() ?? 0;
        }

        private void Update()
        {
            // 监听数据变化
            if (m_avatarStringData != null && m_avatarStringData.GetHashCode() != m_avatarStringHash)
            {
                OnAvatarStringChanged();
            }
        }

        /**
         * 监听变化，自动生成角色
         */
        private void OnAvatarStringChanged()
        {
            // Updated before the empty check so an empty string is not retried every frame.
            m_avatarStringHash = m_avatarStringData?.GetHashCode() ?? 0;

            if (AvatarStringData == null || AvatarStringData == "")
            {
                return;
            }
            
            Action<DIYCharacter> cb = (charater =>
            {
                Debug.Log("====================End Generate===============");
                Character = charater;
                // A failed build gives no character.
                if (Character == null)
                {
                    return;
                }

                var animator = Character.GetComponent<Animator>();
                if (animator != null)
                {
                    var sexType = Character.Sex;
                    // The first entry with a matching Gender wins; with none, the default
                    // controller is used.
                    var vAnimatorOfSexType = CustomAnimatorList.FirstOrDefault(x => x.Gender == sexType);
                    if (vAnimatorOfSexType != null)
                    {
                        animator.runtimeAnimatorController = vAnimatorOfSexType.Animator;
                        // The trigger is set on the next frame, after the new controller has been
                        // assigned.
                        StartCoroutine(SetTriggerCoroutine(animator, vAnimatorOfSexType.Trigger));
                    }
                    else
                    {
                        animator.runtimeAnimatorController = CharacterAnimatorController;
                    }
                }

                // 层级
                Character.Layer = Layer;

                //优化
                if (m_needOptimize)
                {
                    Character.Optimize();
                }

                //绑定父节点()
                if (!AttachCurrentGameObject)
                {
                    Character.transform.SetParent(transform, false);
                }
            });

            // The previous character goes before the new one is built.
            DIYManager.Instance.DestroyCharacter(Character);
            // 生成DIYCharacter对象
            if (AttachCurrentGameObject)
            {
                Debug.Log("====================Start Generate===============");
                // Passing this GameObject builds onto it; passing null lets the manager create the
                // host.
                DIYManager.Instance.GenerateCharacter(AvatarStringData, cb, gameObject, null);
            }
            else
            {
                Debug.Log("====================Start Generate===============");
                DIYManager.Instance.GenerateCharacter(AvatarStringData, cb, null, null);
            }
        }

        private System.Collections.IEnumerator SetTriggerCoroutine(Animator animator, string trigger)
        {
            // Waits one frame before setting the trigger.
            yield return null;
            animator.SetTrigger(trigger);
        }
    }
}

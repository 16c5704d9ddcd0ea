/*
 * Keeps a reference count for a loaded asset: Retain and Release move it up and down, and
 * NeedDestroy reports true once it is zero or below. DIYAssetsData relies on this to decide
 * whether all its assets can be dropped.
 */
using UnityEngine;

namespace DIYAvatar
{
    public class DIYAssetBase : DIYBaseData
    {
        protected int refCount;
        public DIYAssetsData AssetsData { get; set; }

        public void Retain()
        {
            refCount++;
        }

        public void Release()
        {
            refCount--;
        }

        public bool NeedDestroy()
        {
            if (refCount <= 0)
            {
                return true;
            }
            return false;
        }

        public int GetRefCount()
        {
            return refCount;
        }
    }
}

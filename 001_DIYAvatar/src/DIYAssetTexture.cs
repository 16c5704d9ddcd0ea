/*
 * Wraps a loaded texture; CreateTexture hands back the same shared texture each time, not a copy.
 */
using UnityEngine;

namespace DIYAvatar
{
    public class DIYAssetTexture : DIYAssetBase
    {
        private Texture Texture { get; set; }

        public DIYAssetTexture(Texture texture)
        {
            Texture = texture;
        }

        public Texture CreateTexture()
        {
            return Texture;
        }
    }
}

/*
 * Holds the asset list that DIYCharacter releases when no editor root exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DIYAvatar
{
    public class DIYCharacterAssetsHelper : MonoBehaviour
    {
        public List<DIYAssetBase> Assets { get; set; }
    }
}

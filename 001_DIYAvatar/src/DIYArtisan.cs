/*
 * Static entry points over the avatar singletons. Save data is parsed into a DIYAvatarData and its
 * asset ids are collected, id-to-link pairs are registered in DIYAssetLibary, and character
 * creation is forwarded to DIYManager.Instance. Bundle cleanup, timeout and cancel calls go to
 * DIYAssetBundleManager.Instance and are skipped while that Instance is null; DIYManager.Instance
 * is used without that check.
 */
using System;
using System.Collections.Generic;

namespace DIYAvatar
{
    public class DIYArtisan
    {
        /// <summary>
        /// Ids from the ids section come before those from idsDefault. They are appended to the
        /// caller's list, so entries already in it stay and duplicates are kept.
        /// </summary>
        public static DIYAvatarData CreateAvatarData(string saveData, ref List<string> ids)
        {
            DIYAvatarData avatarData = new DIYAvatarData(saveData);
            avatarData.GetAllIds(ref ids);
            return avatarData;
        }

        /// <summary>
        /// Each key becomes an asset ID with its value as the Link; the dictionary is only read.
        /// </summary>
        public static void AddAssetsInfo(ref Dictionary<string, string> infoDic)
        {
            foreach (var id in infoDic.Keys)
            {
                DIYAssetLibary.Instance.AddAsset(new DIYAssetsData
                {
                    ID = id,
                    Link = infoDic[id],
                });
            }
        }

        /// <summary>
        /// A null callback is skipped, so generation can finish with no one notified.
        /// </summary>
        private static void CreateCharacterCompleted(DIYCharacter character, Action<DIYCharacter> onCompleted)
        {
            if (onCompleted != null)
            {
                onCompleted(character);
            }
        }

        public static void CreateCharacter(DIYAvatarData avatarData, Action<DIYCharacter> onCompleted,
            UnityEngine.GameObject gameObject = null, Action<float> onProgress = null)
        {
            // Wrapping the callback sends the result through the null check above instead of
            // handing onCompleted to the manager directly.
            DIYManager.Instance.GenerateCharacter(avatarData, delegate (DIYCharacter character) {
                CreateCharacterCompleted(character, onCompleted);
            }, gameObject,onProgress);
        }

        public static void CreateCharacter(string saveData, Action<DIYCharacter> onCompleted,
            UnityEngine.GameObject gameObject = null,Action<float> onProgress = null)
        {
            DIYManager.Instance.GenerateCharacter(saveData, delegate (DIYCharacter character) {
                CreateCharacterCompleted(character, onCompleted);
            }, gameObject, onProgress);

        }

        public static void ReleaseUnusedAssetBundles()
        {
            if (DIYAssetBundleManager.Instance != null)
            {
                DIYAssetBundleManager.Instance.ReleaseUnusedAssetBundles();
            }
        }

        public static void ReleaseAllAssetBundles()
        {
            if (DIYAssetBundleManager.Instance != null)
            {
                DIYAssetBundleManager.Instance.ReleaseAllAssetBundles();
            }
        }

        public static void SetDebugLevel(DIYDebugLevel level)
        {
            DIYDebug.Level = level;
        }

        public static void SetRequestTimeout(int timeout)
        {
            if (DIYAssetBundleManager.Instance != null)
            {
                DIYAssetBundleManager.Instance.Timeout = timeout;
            }
        }

        /// <summary>
        /// Pending bundle requests are cancelled first, then character generation. The second call
        /// runs even when no bundle manager exists.
        /// </summary>
        public static void CancelAllGenerating()
        {
            if (DIYAssetBundleManager.Instance != null)
            {
                DIYAssetBundleManager.Instance.CancelAllRequestes();
            }
            DIYManager.Instance.CancelAllGenerating();
        }

        public static void ClearAllPersistentFiles()
        {
            if (DIYAssetBundleManager.Instance != null)
            {
                DIYAssetBundleManager.Instance.ClearAllPersistentFiles();
            }
        }
    }
}

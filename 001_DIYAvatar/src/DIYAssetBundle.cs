/*
 * Tracks one asset bundle's name, loaded bundle, load state and in-flight web request. It notifies
 * subscribers when the request finishes, and both notifying and aborting unsubscribe every handler
 * and dispose the request.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace DIYAvatar
{
    public class DIYAssetBundle
    {
        public string name;
        public AssetBundle ab;
        public DIYAssetBundleStates state;
        public UnityWebRequest request;

        public event Action<DIYAssetBundle> requestCompleted;

        public void RequestFinished()
        {
            // With no subscribers it returns here, before the unsubscribe and dispose steps run.
            if (requestCompleted == null)
            {
                return;
            }
            requestCompleted(this);
            ClearAllRequestFinished();
            DestroyRequest();
        }

        void ClearAllRequestFinished()
        {
            if (requestCompleted == null)
            {
                return;
            }
            // GetInvocationList returns a copy, so removing handlers while looping over it is
            // allowed.
            foreach (var d in requestCompleted.GetInvocationList())
            {
                requestCompleted -= d as Action<DIYAssetBundle>;
            }
        }

        public void DestroyRequest()
        {
            if (request != null)
            {
                request.Dispose();
                request = null;
            }
        }

        public void AbortRequest()
        {
            if (request != null)
            {
                request.Abort();
            }
            ClearAllRequestFinished();
            DestroyRequest();
            // Only a load still in progress is marked Failed; any other state stays as it was.
            if (state == DIYAssetBundleStates.Loading)
            {
                state = DIYAssetBundleStates.Failed;
            }
        }
    }
}

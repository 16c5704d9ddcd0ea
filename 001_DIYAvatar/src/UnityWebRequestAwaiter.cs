/*
 * Lets a UnityWebRequest async operation be awaited. GetAwaiter builds an awaiter that hooks the
 * operation's completed event, stores the continuation given by the await, and on completion runs
 * it and then the optional Completed callback. GetResult returns nothing, so the outcome is read
 * from the request.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

public class UnityWebRequestAwaiter : INotifyCompletion
{
    UnityWebRequestAsyncOperation asyncOp;
    Action continuation;

    public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOp)
    {
        this.asyncOp = asyncOp;
        asyncOp.completed += OnRequestCompleted;
    }

    public bool IsCompleted
    {
        get
        {
            return this.asyncOp.isDone;
        }
    }

    public void GetResult()
    {
    }

    public void OnCompleted(Action continuation)
    {
        this.continuation = continuation;
    }

    public Action<UnityWebRequestAsyncOperation> Completed;

    void OnRequestCompleted(AsyncOperation obj)
    {
        // The await's continuation runs before the Completed callback.
        continuation?.Invoke();
        Completed?.Invoke(asyncOp);
    }
}

public static class ExtensionMethods
{
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOp)
    {
        return new UnityWebRequestAwaiter(asyncOp);
    }
}

// Stand-in for Unity's job system, native collections and Burst (Unity.Jobs, Unity.Collections,
// Unity.Burst; Unity engine, not rebuilt here): the members this project calls. A NativeArray holds a
// managed array; Schedule runs Execute for every index now, so Complete has nothing to wait for.
using System;

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return default;
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator
    {
        TempJob,
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    // Lets a parallel-for job write outside its own index; the stand-in runs no safety checks.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        // Shared by every copy of this struct, as a native buffer is; null once disposed.
        T[] buffer;

        public NativeArray(T[] array, Allocator allocator)
        {
            buffer = (T[])array.Clone();
        }

        public T this[int index]
        {
            get => Buffer[index];
            set => Buffer[index] = value;
        }

        T[] Buffer => buffer ?? throw new ObjectDisposedException("NativeArray", "The NativeArray has been deallocated.");

        public void CopyTo(T[] array)
        {
            if (array.Length != Buffer.Length)
            {
                throw new ArgumentException("source and destination length must be the same");
            }
            Array.Copy(Buffer, array, Buffer.Length);
        }

        public void Dispose()
        {
            _ = Buffer;
            buffer = null;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}

using Xunit;

// The engine stand-in keeps static state (the scene, settings paths, the Common singleton).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The engine keeps its settings and language data in statics that several test classes set: run the classes one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The engine stand-in runs one player loop for the whole process: tests that run frames must not
// run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

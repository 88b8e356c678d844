using Xunit;

// The engine stand-in is static state: the tests run one at a time, each from a reset engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

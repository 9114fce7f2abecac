using Xunit;

// The game keeps static state (cannons, parameters, the scene), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

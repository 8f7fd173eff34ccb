using Xunit;

// The library keeps static state (activity IDs, the delayed-update queue, the dispatcher), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

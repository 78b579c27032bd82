using Xunit;

// Several tests share the registry, the event log and timing; they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

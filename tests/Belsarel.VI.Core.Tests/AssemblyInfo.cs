using Xunit;

// LogManager.Logger and NLog's configuration are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

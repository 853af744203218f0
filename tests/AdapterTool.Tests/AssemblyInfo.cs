using Xunit;

// The program keeps one connection for the whole process (ConnectionMgr), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

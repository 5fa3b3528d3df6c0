using Xunit;

// The plug-in and the stand-ins share static state (the engine, the game, the hub): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

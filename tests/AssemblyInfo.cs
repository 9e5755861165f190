// The engine's loop, the input library and the simulated devices are one per process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

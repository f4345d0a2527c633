// Tests drive the Unity stand-in's global scene and frame loop: they must not run in parallel.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

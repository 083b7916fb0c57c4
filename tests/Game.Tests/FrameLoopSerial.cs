// The Unity stand-in's frame loop, Time and shader globals are static: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

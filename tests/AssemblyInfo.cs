// The engine stand-in's frame loop and the server stand-in's ports are shared by the whole process: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The SDK keeps its label, printer language and output in statics, and libgdiplus text drawing
// is not safe across threads: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

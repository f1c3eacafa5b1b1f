using Xunit;

// One form at a time: the tests share the display and the message loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

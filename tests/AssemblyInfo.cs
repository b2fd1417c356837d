using Xunit;

// The WinForms windows of several parts share Mono's one X11 driver: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

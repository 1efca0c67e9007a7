using Xunit;

// The engine and Photon stand-ins hold global state, as Unity and PUN do: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The programs read process-wide settings (environment variables, common folders), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

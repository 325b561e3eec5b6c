namespace Scout.Common14
{
  /// <summary>
  /// Levels at which job worker traces are indented.
  /// </summary>
  public enum JobWorkerTraceIndents
  {
    Scheduler,
    Chain,
    Job,
    ConcerningJob
  }

  public enum UserStatus
  {
    Information,
    Warning,
    Error,
    Success,
    // The worker's names for the levels the app draws.
    Loop = Success,
    AdaptaterConnected = Success,
    POSInconsistent = Warning,
    VeloceGuidelines = Information
  }
}

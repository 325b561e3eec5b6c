using System;

namespace Scout.Common14
{
  /// <summary>
  /// A text message between the programs, such as "RestartWorker_..." or "OpenForm". The setter
  /// raises MessageChanged only when the value differs.
  /// </summary>
  public class CoreMessage
  {
    private static object _MessageLock = new object();
    [Newtonsoft.Json.JsonIgnore] private string _Message;

    public string Message
    {
      get { lock (_MessageLock) return _Message; }
      set
      {
        bool valueChanged = false;
        lock (_MessageLock)
          if (value != _Message)
          {
            _Message = value;
            valueChanged = true;
          }
        if (valueChanged && MessageChanged != null)
          MessageChanged(_Message);
      }
    }

    public event Action<string> MessageChanged;
  }

  /// <summary>
  /// The context key the tray app asks the worker to pair with.
  /// </summary>
  public class WorkerContextRequest
  {
    public Guid? Context { get; set; }
  }

  /// <summary>
  /// The mirror-table folder the tray app asks the worker to use; "" clears it.
  /// </summary>
  public class WorkerMirrorTableRequest
  {
    public string Path { get; set; }
  }
}

/*
 * Keeps a worker's state (id, job, status, user status, messages, configuration flags, context,
 * version, mirror table details and POS info) in locked properties that announce their changes.
 * Every setter follows one pattern. It compares and stores under a per-property lock. Then, once
 * the lock is released, it raises the class-wide Changed event followed by the property's own
 * typed event. Assigning a value equal to the current one raises nothing, and Json.NET attributes
 * keep the backing storage out of serialization.
 */
using System;
using Scout;

namespace Scout.Common14
{
  /// <summary>
  /// Observers can subscribe to Changed to hear about any property, or to one typed event per
  /// property.
  /// </summary>
  public class WorkerInfo
  {
    /// <summary>
    /// Each lock object is static, so it serializes access to its property across every WorkerInfo
    /// instance, not just this one.
    /// </summary>
    private static object _IdLock = new object();
    /// <summary>
    /// Nullable so null can mean unset; setting null over an existing value counts as a change and
    /// raises events.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] private Guid? _Id;
    private static object _JobLock = new object();
    [Newtonsoft.Json.JsonIgnore] private string _Job;
    private static object _StatusLock = new object();
    [Newtonsoft.Json.JsonIgnore] private string _Status;
    private static object _UserLock = new object();
    [Newtonsoft.Json.JsonIgnore] private UserStatus? _UserStatus;
    private static object _FloorInterfaceMessageLock = new object();
    [Newtonsoft.Json.JsonIgnore] private string _FloorInterfaceMessage;
    private static object _CanConfigureLock = new object();
    [Newtonsoft.Json.JsonIgnore] private bool? _CanConfigure;

    /// <summary>
    /// Raised with the instance itself after any setter stores a new value, and always before that
    /// property's own event.
    /// </summary>
    public event Action<WorkerInfo> Changed;

    public Guid? Id
    {
      get { lock (_IdLock) return _Id; }
      set
      {
        // Records whether the store happened so the events can be raised after the lock is
        // released.
        bool valueChanged = false;
        // Comparison and store happen together under the lock, so when two threads assign the same
        // new value only the first sees a change and events fire once.
        lock (_IdLock)
          if (value != _Id)
          {
            _Id = value;
            valueChanged = true;
          }
        // Events are raised outside the lock, so a slow handler does not hold up other threads
        // reading or writing this property.
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          // The handler receives the backing field as read at this point, after the lock has been
          // released.
          if (IdChanged != null)
            IdChanged(_Id);
        }
      }
    }
    /// <summary>
    /// Raised only on an actual change: setting the same Guid twice fires it once.
    /// </summary>
    public event Action<Guid?> IdChanged;

    public string Job
    {
      get { lock (_JobLock) return _Job; }
      set
      {
        bool valueChanged = false;
        // String != compares contents, so assigning an equal string built elsewhere is not treated
        // as a change.
        lock (_JobLock)
          if (value != _Job)
          {
            _Job = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (JobChanged != null)
            JobChanged(_Job);
        }
      }
    }
    public event Action<String> JobChanged;

    public string Status
    {
      get { lock (_StatusLock) return _Status; }
      set
      {
        bool valueChanged = false;
        lock (_StatusLock)
          if (value != _Status)
          {
            _Status = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (StatusChanged != null)
            StatusChanged(_Status);
        }
      }
    }
    public event Action<String> StatusChanged;

    public UserStatus? UserStatus
    {
      get { lock (_UserLock) return _UserStatus; }
      set
      {
        bool valueChanged = false;
        // For the nullable enum, null against null is equal and null against any value is unequal,
        // so going from unset to set raises events.
        lock (_UserLock)
          if (value != _UserStatus)
          {
            _UserStatus = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (UserStatusChanged != null)
            UserStatusChanged(_UserStatus);
        }
      }
    }
    public event Action<UserStatus?> UserStatusChanged;

    public string FloorInterfaceMessage
    {
      get { lock (_FloorInterfaceMessageLock) return _FloorInterfaceMessage; }
      set
      {
        bool valueChanged = false;
        lock (_FloorInterfaceMessageLock)
          if (value != _FloorInterfaceMessage)
          {
            _FloorInterfaceMessage = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (FloorInterfaceMessageChanged != null)
            FloorInterfaceMessageChanged(_FloorInterfaceMessage);
        }
      }
    }
    public event Action<String> FloorInterfaceMessageChanged;

    public bool? CanConfigure
    {
      get { lock (_CanConfigureLock) return _CanConfigure; }
      set
      {
        bool valueChanged = false;
        // With bool? there are three states, null, false and true, and any move between two of
        // them is a change.
        lock (_CanConfigureLock)
          if (value != _CanConfigure)
          {
            _CanConfigure = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (CanConfigureChanged != null)
            CanConfigureChanged(_CanConfigure);
        }
      }
    }
    public event Action<bool?> CanConfigureChanged;

    private static object _ContextLock = new object();
    /// <summary>
    /// Unlike the earlier backing members, this one and those after it are private auto-properties,
    /// reached only through their public wrappers.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] private Guid? _Context { get; set; }

    public Guid? Context
    {
      get { lock (_ContextLock) return _Context; }
      set
      {
        bool valueChanged = false;
        lock (_ContextLock)
          if (value != _Context)
          {
            _Context = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (ContextChanged != null)
            ContextChanged(_Context);
        }
      }
    }
    public event Action<Guid?> ContextChanged;

    private static object _VersionLock = new object();
    [Newtonsoft.Json.JsonIgnore] private String _Version { get; set; }

    public String Version
    {
      get { lock (_VersionLock) return _Version; }
      set
      {
        bool valueChanged = false;
        lock (_VersionLock)
          if (value != _Version)
          {
            _Version = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (VersionChanged != null)
            VersionChanged(_Version);
        }
      }
    }
    public event Action<String> VersionChanged;

    private static object _MirrorTableAvailableLock = new object();
    /// <summary>
    /// Follows the same compare, store and notify pattern as the properties above, with its own
    /// separate lock.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] private bool? _MirrorTableAvailable { get; set; }

    public bool? MirrorTableAvailable
    {
      get { lock (_MirrorTableAvailableLock) return _MirrorTableAvailable; }
      set
      {
        bool valueChanged = false;
        lock (_MirrorTableAvailableLock)
          if (value != _MirrorTableAvailable)
          {
            _MirrorTableAvailable = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (MirrorTableAvailableChanged != null)
            MirrorTableAvailableChanged(_MirrorTableAvailable);
        }
      }
    }
    public event Action<bool?> MirrorTableAvailableChanged;

    private static object _MirrorTableLock = new object();
    [Newtonsoft.Json.JsonIgnore] private String _MirrorTable { get; set; }

    public String MirrorTable
    {
      get { lock (_MirrorTableLock) return _MirrorTable; }
      set
      {
        bool valueChanged = false;
        lock (_MirrorTableLock)
          if (value != _MirrorTable)
          {
            _MirrorTable = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (MirrorTableChanged != null)
            MirrorTableChanged(_MirrorTable);
        }
      }
    }
    public event Action<String> MirrorTableChanged;

    private static object _POSLock = new object();
    private POSInfo _POS { get; set; }

    public POSInfo POS
    {
      get { lock (_POSLock) return _POS; }
      set
      {
        bool valueChanged = false;
        // The comparison uses whatever != means for POSInfo; unless that type defines it, a new
        // object with equal contents counts as a change.
        lock (_POSLock)
          if (value != _POS)
          {
            _POS = value;
            valueChanged = true;
          }
        if (valueChanged)
        {
          if (Changed != null)
            Changed(this);
          if (POSChanged != null)
            POSChanged(_POS);
        }
      }
    }
    public event Action<POSInfo> POSChanged;
  }
}

/*
 * Holds a nullable date under a lock and raises Changed, then DateChanged, whenever a set stores a
 * different value.
 */
using Newtonsoft.Json;
using System;

namespace Scout.Common14
{ public class ServiceInfo
  {
    /// <summary>
    /// Static, so every instance shares one lock.
    /// </summary>
    private static object _DateLock = new object();
    [JsonIgnore] private          DateTime?     _Date;

    public event Action<ServiceInfo> Changed;

    public DateTime? Date
    { get
      { lock ( _DateLock )
          return _Date; }
		  set
      { bool changed = false;
		    lock ( _DateLock )
        { if ( value != _Date )
          { _Date = value;
            changed = true; } }
        // Handlers run after the lock is released; setting an equal value raises nothing.
        if ( changed )
        { if ( Changed != null )
              Changed.Invoke(this);
          if ( DateChanged != null )
              DateChanged.Invoke(_Date); } } }

    public event Action<DateTime?> DateChanged; } }

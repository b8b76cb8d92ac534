/*
 * Bridges a COM connection point to a .NET event. Each handler that is added gets its own sink
 * helper advised on the connection point, and removing the handler unadvises that helper. The
 * connection point is looked up lazily on the first add, from a container held only by weak
 * reference. The connection point and the helper list are released together when the last handler
 * is removed or on Dispose; after that, the next add looks them up again. Every add, remove and
 * Dispose runs under a lock on the provider itself.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
  using System.Threading;

  internal sealed class ILocRefEvents_EventProvider : ILocRefEvents_Event, IDisposable
  {
    /// <summary>
    /// A weak reference, so the provider does not keep the COM container alive.
    /// </summary>
    private WeakReference m_wkConnectionPointContainer;
    /// <summary>
    /// Sink helpers in the order they were advised. The list is null exactly when m_ConnectionPoint
    /// is null, because Init sets both and remove and Dispose clear both.
    /// </summary>
    private ArrayList m_aEventSinkHelpers;
    private IConnectionPoint m_ConnectionPoint;

    private void Init()
    {
      IConnectionPoint point = null;
      // The events interface id is built from a fixed byte table. The container is read through
      // the weak reference, so it must still be alive when Init runs.
      Guid eventsGuid = new Guid(new byte[16]
      {
        88,
        50,
        102,
        66,
        142,
        223,
        253,
        78,
        158,
        64,
        11,
        51,
        190,
        214,
        203,
        89
      });
      ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref eventsGuid, out point);
      this.m_ConnectionPoint = point;
      this.m_aEventSinkHelpers = new ArrayList();
    }

    public event ILocRefEvents_OnEditListenerFlagChangedEventHandler OnEditListenerFlagChanged
    {
      add
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(this, ref lockTaken);
          // The first handler, or the first one after the last handler was removed, triggers the
          // lookup.
          if (this.m_ConnectionPoint == null)
            this.Init();
          ILocRefEvents_SinkHelper locRefEventsSinkHelper = new ILocRefEvents_SinkHelper();
          int pdwCookie = 0;
          // Advise returns a cookie for this helper's connection, which is kept so that remove or
          // Dispose can unadvise it. Adding the same delegate twice creates two separate
          // connections.
          this.m_ConnectionPoint.Advise(locRefEventsSinkHelper, out pdwCookie);
          locRefEventsSinkHelper.m_dwCookie = pdwCookie;
          locRefEventsSinkHelper.m_OnEditListenerFlagChangedDelegate = value;
          this.m_aEventSinkHelpers.Add(locRefEventsSinkHelper);
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(this);
        }
      }
      remove
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(this, ref lockTaken);
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            int index = 0;
            // On an empty list the return still passes through finally, so the lock is released.
            if (0 >= count)
              return;
            do
            {
              ILocRefEvents_SinkHelper sinkHelper = (ILocRefEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Delegate equality compares target and method, so only the first matching helper is
              // removed, even if the handler was added more than once.
              if (sinkHelper.m_OnEditListenerFlagChangedDelegate != null && sinkHelper.m_OnEditListenerFlagChangedDelegate.Equals(value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                // count is the size before removal. With 2 helpers, one remains and the connection
                // stays. With 1, the list is now empty, so the connection point is released and
                // both fields are nulled for a fresh Init.
                if (count > 1)
                  break;
                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              else
                ++index;
            }
            while (index < count);
          }
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(this);
        }
      }
    }

    public ILocRefEvents_EventProvider(object connectionPointContainer)
    {
      this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) connectionPointContainer, false);
    }

    public void Dispose()
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint != null)
        {
          // Every remaining helper is unadvised before the connection point itself is released.
          foreach (ILocRefEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          Marshal.ReleaseComObject(this.m_ConnectionPoint);
          this.m_ConnectionPoint = null;
          this.m_aEventSinkHelpers = null;
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
      GC.SuppressFinalize(this);
    }
  }
}

namespace ESRI.Solutions.LocationReferencing.Core
{
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
  using System.Threading;

  /// <summary>
  /// Bridges .NET event subscription to a COM connection point: every add advises a fresh sink
  /// helper, and every remove unadvises the first helper whose delegate equals the given one.
  /// </summary>
  internal sealed class ILocRefEvents_EventProvider : ILocRefEvents_Event, IDisposable
  {
    /// <summary>
    /// Held weakly so this provider does not keep the event source alive.
    /// </summary>
    private WeakReference m_wkConnectionPointContainer;
    private ArrayList m_aEventSinkHelpers;
    private IConnectionPoint m_ConnectionPoint;

    private void Init()
    {
      IConnectionPoint point = (IConnectionPoint) null;
      Guid eventsGuid = new Guid(new byte[16]
      {
        (byte) 88,
        (byte) 50,
        (byte) 102,
        (byte) 66,
        (byte) 142,
        (byte) 223,
        (byte) 253,
        (byte) 78,
        (byte) 158,
        (byte) 64,
        (byte) 11,
        (byte) 51,
        (byte) 190,
        (byte) 214,
        (byte) 203,
        (byte) 89
      });
      ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref eventsGuid, out point);
      this.m_ConnectionPoint = (IConnectionPoint) point;
      this.m_aEventSinkHelpers = new ArrayList();
    }

    public event ILocRefEvents_OnEditListenerFlagChangedEventHandler OnEditListenerFlagChanged
    {
      add
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter((object) this, ref lockTaken);
          // Init runs on the first add, and again after the last remove has released the
          // connection point and nulled the helper list.
          if (this.m_ConnectionPoint == null)
            this.Init();
          ILocRefEvents_SinkHelper locRefEventsSinkHelper = new ILocRefEvents_SinkHelper();
          int pdwCookie = 0;
          // The cookie from Advise is the handle Unadvise needs later, so it is stored on the
          // helper that was advised.
          this.m_ConnectionPoint.Advise((object) locRefEventsSinkHelper, out pdwCookie);
          locRefEventsSinkHelper.m_dwCookie = pdwCookie;
          locRefEventsSinkHelper.m_OnEditListenerFlagChangedDelegate = value;
          this.m_aEventSinkHelpers.Add((object) locRefEventsSinkHelper);
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit((object) this);
        }
      }
      remove
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter((object) this, ref lockTaken);
          if (this.m_aEventSinkHelpers != null)
          {
            int count = this.m_aEventSinkHelpers.Count;
            int index = 0;
            if (0 >= count)
              return;
            do
            {
              ILocRefEvents_SinkHelper sinkHelper = (ILocRefEvents_SinkHelper) this.m_aEventSinkHelpers[index];
              // Delegate Equals compares target and method, so a handler added twice needs two
              // removes; each remove drops only the first match.
              if (sinkHelper.m_OnEditListenerFlagChangedDelegate != null && sinkHelper.m_OnEditListenerFlagChangedDelegate.Equals((object) value))
              {
                this.m_aEventSinkHelpers.RemoveAt(index);
                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                // count was taken before RemoveAt, so a count of 1 means the list is now empty:
                // release the connection point and clear state so the next add starts over.
                if (count > 1)
                  break;
                Marshal.ReleaseComObject((object) this.m_ConnectionPoint);
                this.m_ConnectionPoint = (IConnectionPoint) null;
                this.m_aEventSinkHelpers = (ArrayList) null;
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
            Monitor.Exit((object) this);
        }
      }
    }

    public ILocRefEvents_EventProvider(object connectionPointContainer)
    {
      this.m_wkConnectionPointContainer = new WeakReference((object) (IConnectionPointContainer) connectionPointContainer, false);
    }

    public void Dispose()
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter((object) this, ref lockTaken);
        if (this.m_ConnectionPoint != null)
        {
          foreach (ILocRefEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          Marshal.ReleaseComObject((object) this.m_ConnectionPoint);
          this.m_ConnectionPoint = (IConnectionPoint) null;
          this.m_aEventSinkHelpers = (ArrayList) null;
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit((object) this);
      }
      GC.SuppressFinalize((object) this);
    }
  }
}

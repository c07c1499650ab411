using System;
using System.Collections.Generic;
using System.Linq;

namespace CompanionApp
{
  /// <summary>
  /// The request handler contains a queue of API requests and maintains a fixed max pending
  /// connections, since exceeding it causes a flood of requests on the master server. 
  /// </summary>
  public class MCRequestHandler
  {
    /// <summary>
    /// The Low pass stops above 25 pending. The High pass continues up to 35, giving high-priority
    /// requests 10 slots the others cannot take.
    /// </summary>
    private const int MAX_PENDING_REQUESTS = 25;

    /// <summary> How many requests should be able to run from the high priority queue without affecting the normal queue </summary>
    private const int HIGH_PRI_PENDING_SLOTS = 10;

    public delegate bool ShouldSendRequestCallback(MCMessage request);

    class RequestObject
    {
      public MCMessage Message;
      public ShouldSendRequestCallback ShouldSend;
      public float Delay;
      public DateTime QueuedTime;

      public RequestObject(MCMessage message, ShouldSendRequestCallback shouldSend, float delay)
      {
        Message = message;
        ShouldSend = shouldSend;
        Delay = delay;
        QueuedTime = DateTime.UtcNow;
      }
    }

    private MCAPISubscriber mSubscriber;
    private readonly bool mEnableDebugLog;
    private BackgroundUpdate mDebugLogUpdate;
    private BackgroundUpdate mUpdate;
    /// <summary>
    /// The queue index is the enum value cast to int, and a higher index means higher priority.
    /// MCRequestPriority values must run contiguously from 0.
    /// </summary>
    private int PRIORITY_COUNT = Enum.GetValues(typeof(MCRequestPriority)).Length;
    private List<Queue<RequestObject>> mPriorities = new List<Queue<RequestObject>>();

    public MCRequestHandler(MCAPISubscriber subscriber)
    {
      mSubscriber = subscriber;
      for (int i = 0; i < PRIORITY_COUNT; ++i)
      {
        mPriorities.Add(new Queue<RequestObject>());
      }

      if( mEnableDebugLog )
      {
        mDebugLogUpdate = new BackgroundUpdate( 5000, DebugLogCallback, false );
      }  
     
      mUpdate = new BackgroundUpdate(100, AttemptToSendNextRequest, false);
    }

    private void DebugLogCallback()
    {
      string debug = "\n\nIn queue:\n";
      lock (mPriorities)
      {
        for( int i = 0; i < mPriorities.Count; ++i )
        {
          debug += i.ToString() + " : " + mPriorities[i].Count.ToString() + "\n";
        }
      }

      debug += "Pending: " + mSubscriber.PendingRequests.ToString() + "\n";

      CompanionApp.Get().Platform.DebugLog( debug );
    }

    /// <summary>Clear out all queued requests </summary>
    public void Clear()
    {
      lock (mPriorities)
      {
        foreach (var queue in mPriorities)
        {
          queue.Clear();
        }
      }
    }

    public void UnInit()
    {
      Clear();
      mUpdate.UnInit();
      mUpdate = null;
      if( mDebugLogUpdate != null )
      {
        mDebugLogUpdate.UnInit();
        mDebugLogUpdate = null;
      }
    }

    /// <summary> Adds the message to the given priority queue </summary>
    public void AddToQueue(MCMessage request, MCRequestPriority priority, float minDelay = 0, ShouldSendRequestCallback callback = null)
    {
      lock (mPriorities)
      {
        mPriorities[(int)priority].Enqueue(new RequestObject(request, callback, minDelay));
      }
    }

    /// <summary> Sends the next message </summary>
    private bool SendNextRequest(MCRequestPriority minPri)
    {
      // Scans from the highest priority down to minPri and sends at most one request per call.
      // Requests still inside their delay rotate to the back. A request whose ShouldSend returns
      // false is dequeued and dropped.
      int currPriority = PRIORITY_COUNT - 1;
      lock (mPriorities)
      {
        for (; currPriority >= (int)minPri; --currPriority)
        {
          var currentPriority = mPriorities[currPriority];
          int count = currentPriority.Count;
          for (int i = 0; i < count; ++i)
          {
            var request = currentPriority.Dequeue();
            // The delay counts from QueuedTime, set once at creation, so rotating a request does
            // not restart it.
            if( (float)(DateTime.UtcNow - request.QueuedTime).TotalSeconds < request.Delay )
            {
              // Not time to retry yet, push it to the back of the priority queue and continue
              currentPriority.Enqueue(request);
            }
            else if (request.ShouldSend == null || request.ShouldSend(request.Message))
            {
              request.Message.SendRequest();
              // Records how many requests remain in this queue after the send.
              Profiler.Singleton().SetStat("RequestPriority" + currPriority.ToString(), currentPriority.Count.ToString());
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Checks the number of pending requests and sends requests if
    /// the pending request count is small enough.
    /// </summary>
    private void AttemptToSendNextRequest()
    {
      // The first loop may send from any priority. The second, checked against the higher limit,
      // sends only High and above.
      using (ProfileBlock p = new ProfileBlock("Request Handler Update"))
      {
        while( (mSubscriber.PendingRequests <= MAX_PENDING_REQUESTS) && 
          SendNextRequest(MCRequestPriority.Low) )
          ;

        while( (mSubscriber.PendingRequests <= (MAX_PENDING_REQUESTS + HIGH_PRI_PENDING_SLOTS)) &&
          SendNextRequest(MCRequestPriority.High) )
          ;
      }
    }
  }
}

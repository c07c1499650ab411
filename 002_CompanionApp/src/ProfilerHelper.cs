//
// Profiler
//
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CompanionApp
{
  /// <summary>
  /// Profiler is a function tracing tool that builds a tree of the functions run on a thread
  /// This tree records the time each function took to execute and allows the programmer to
  /// later break down where time is being spent.
  ///
  /// The Profiler should be accessed through Profiler.Singleton() and is thread safe.
  /// </summary>
  public class Profiler
  {
    /// <summary>
    /// One shared instance, created when the type is first used.
    /// </summary>
    static Profiler mSingleton = new Profiler();
    /// <summary> Set to enable logging </summary>
    private bool mEnableLogging = false;

    public static Profiler Singleton()
    {
      return mSingleton;
    }

    /// <summary>
    /// Stats appear in the header of every history dump.
    /// </summary>
    public void SetStat( string statName, string statValue )
    {
      lock( mStats )
      {
        if( !mStats.ContainsKey( statName ) )
        {
          mStats.Add( statName, statValue );
        }
        else
        {
          mStats[ statName ] = statValue;
        }
      }
    }

    public void NameThisThread( string name )
    {
      // The name heads this thread's log dumps; it defaults to the managed thread id.
      GetHistory( System.Threading.Thread.CurrentThread.ManagedThreadId ).ThreadName = name;
    }

    /// <summary> Starts tracing the given block </summary>
    public void StartBlock( ProfileBlock block )
    {
      // Only the depth changes here. The block is recorded when it ends, so History is in
      // completion order: children first, the top level last.
      ThreadHistory history = GetHistory( block.ThreadId );
      history.CurrentDepth++;
    }

    /// <summary> Ends tracing the given block </summary>
    public void EndBlock( ProfileBlock block )
    {
      ThreadHistory history = GetHistory( block.ThreadId );
      history.CurrentDepth--;

      ProfileBlock copy = block.Copy();
      // Depth is the number of blocks still open: the top level gets 0 and its children 1. Blocks
      // must close in reverse order of opening.
      copy.Depth = history.CurrentDepth;
      history.History.Add( copy );

      // When the outermost block closes, the history is optionally dumped and then cleared.
      if( history.CurrentDepth == 0 )
      {
        if( mEnableLogging )
          WriteHistory( history );

        history.History.Clear();
      }
    }

    private void WriteHistory( ThreadHistory history )
    {
      // The top-level block finishes last.
      if( history.History[history.History.Count - 1].Elapsed.TotalMilliseconds < 10 )
        return;

      string historyString = history.ThreadName + ":\n";
      lock (mStats)
      {
        foreach (var statKVP in mStats)
        {
          historyString += statKVP.Key + ": " + statKVP.Value + " ";
        }
      }

      historyString += "\n";
      // Walking backwards prints each parent before its children, with siblings reversed. Example:
      // A holding B then C is stored B, C, A and printed A, C, B.
      for( int i = (history.History.Count - 1); i >= 0; --i )
      {
        ProfileBlock block = history.History[i];
        for( int j = 0; j < block.Depth; ++j )
          historyString += "  ";

        historyString += block.Name + " " + ((long)block.Elapsed.TotalMilliseconds).ToString() + "\n";
      }

      CompanionApp.Get().Platform.DebugLog( historyString );
    }

    private ThreadHistory GetHistory( int thread )
    {
      // The lock guards only the dictionary. Each ThreadHistory is touched only by blocks carrying
      // its thread id.
      lock( mThreadHistories )
      {
        ThreadHistory ret;
        if( !mThreadHistories.TryGetValue( thread, out ret ) )
        {
          ret = new ThreadHistory();
          ret.ThreadName = thread.ToString();
          mThreadHistories.Add( thread, ret );
        }

        return ret;
      }
    }

    /// <summary> Each thread has a history so we can't just have a simple stack of profile blocks </summary>
    Dictionary<int, ThreadHistory> mThreadHistories = new Dictionary<int,ThreadHistory>();

    class ThreadHistory
    {
      public string ThreadName { get; set; }
      public List<ProfileBlock> History { get; set; } = new List<ProfileBlock>();
      public int CurrentDepth;
    }

    Dictionary<string, string> mStats = new Dictionary<string, string>();
 }

  /// <summary>
  /// A profile block is a measurement of a block of code execution time that comprises
  /// part of the function trace tree used by the profiler. See the documentation for
  /// Profiler for details on how to use.
  /// </summary>
  public class ProfileBlock : IDisposable
  {
    /// <summary> The name is taken from the function name </summary>
    public string Name { get; private set; }

    /// <summary> The duration of the block </summary>
    public TimeSpan Elapsed { get { return mEnd - mBegin; } }

    /// <summary> The thread the block was recorded on </summary>
    public int ThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;

    /// <summary> How many parents the block has. This helps recreate the function call tree </summary>
    public int Depth { get; set; }

    private Profiler mProfiler;
    /// <summary>
    /// Captured at field initialization, before StartBlock runs.
    /// </summary>
    DateTime mBegin = DateTime.Now;
    DateTime mEnd;

    public ProfileBlock( string name )
    {
      Name = name;
      mProfiler = Profiler.Singleton();
      mProfiler.StartBlock( this );
    }

    public ProfileBlock( string name, Profiler profiler )
    {
      Name = name;
      mProfiler = profiler;
      profiler.StartBlock( this );
    }

    ProfileBlock()
    {
    }

    /// <summary>
    /// History keeps a snapshot so later changes to the live block do not alter the record. The
    /// private constructor skips StartBlock.
    /// </summary>
    public ProfileBlock Copy()
    {
      return new ProfileBlock()
      {
        Name = this.Name,
        ThreadId = this.ThreadId,
        Depth = this.Depth,
        mBegin = this.mBegin,
        mEnd = this.mEnd,
        mProfiler = this.mProfiler
      };
    }

    /// <summary>
    /// Explicit implementation, so disposal happens only through using or a cast to IDisposable.
    /// EndBlock uses the block's ThreadId, not the disposing thread's.
    /// </summary>
    void IDisposable.Dispose()
    {
      mEnd = DateTime.Now;
      mProfiler.EndBlock( this );
    }
  }
}

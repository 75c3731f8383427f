// Stands in for the maker's CAN log file writer and playback.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DsCanDriverShell;
using Quavoria.Project;

namespace DsCanLib
{
  /// <summary>
  /// One log file a run, written by a background task, a line a frame: time (ms), channel id, identifier and data bytes.
  /// </summary>
  public class CanLogWriter
  {
    private BlockingCollection<string> m_queue = new BlockingCollection<string>();
    private Task m_task;

    public CanLogWriter()
    {
      FileName = Path.Combine(AppContext.BaseDirectory, "CanLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
      m_task = Task.Factory.StartNew(() =>
      {
        using (StreamWriter writer = new StreamWriter(FileName))
        {
          foreach (string line in m_queue.GetConsumingEnumerable())
          {
            writer.WriteLine(line);
            if (m_queue.Count == 0)
              writer.Flush();
          }
        }
      }, TaskCreationOptions.LongRunning);
    }

    public string FileName { get; private set; }

    public ProcessCanMessageCb ChannelCallback(int channelId)
    {
      return cm =>
      {
        m_queue.Add(string.Format("{0} {1} {2}", cm.Time, channelId, cm));
        return false;
      };
    }

    /// <summary>
    /// Writes what is still queued and ends the task.
    /// </summary>
    public void Close()
    {
      m_queue.CompleteAdding();
      m_task.Wait();
    }
  }
}

namespace Quavoria.DsCanLib.Playback
{
  public class PlaybackController
  {
    public enum ePlaybackAction { START_PLAYBACK, STOP_PLAYBACK }

    private Dictionary<int, ProcessCanMessageCb> m_messageCbs = new Dictionary<int, ProcessCanMessageCb>();
    private Action<ePlaybackAction> m_actionCbs;
    private CancellationTokenSource m_stop = new CancellationTokenSource();

    public void AddChannel(int channelId, ProcessCanMessageCb messageCb, Action<ePlaybackAction> actionCb)
    {
      m_messageCbs[channelId] = messageCb;
      m_actionCbs += actionCb;
    }

    public Task Start(string fileName)
    {
      m_stop = new CancellationTokenSource();
      CancellationToken stop = m_stop.Token;
      return Task.Run(() => Play(fileName, stop));
    }

    public void Stop()
    {
      m_stop.Cancel();
    }

    /// <summary>
    /// Hands each line's frame to its channel at the line's time relative to the first line.
    /// </summary>
    private void Play(string fileName, CancellationToken stop)
    {
      m_actionCbs(ePlaybackAction.START_PLAYBACK);
      Stopwatch clock = Stopwatch.StartNew();
      int? first = null;
      int lineNumber = 0;
      foreach (string line in File.ReadLines(fileName))
      {
        lineNumber++;
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int time, channelId;
        CanMessage cm;
        try
        {
          time = int.Parse(words[0]);
          channelId = int.Parse(words[1]);
          cm = CanMessage.Parse(words, 2);
        }
        catch (SystemException)
        {
          UiMessage.Display("Playback: cannot read line " + lineNumber, UiMessage.eType.ERROR);
          continue;
        }
        first = first ?? time;
        if (stop.WaitHandle.WaitOne(Math.Max(0, time - first.Value - (int)clock.ElapsedMilliseconds)))
          break;
        cm.Time = time;
        ProcessCanMessageCb cb;
        if (m_messageCbs.TryGetValue(channelId, out cb))
          cb(cm);
      }
      m_actionCbs(ePlaybackAction.STOP_PLAYBACK);
    }
  }
}

// Stands in for the maker's CAN driver shell; CanIo stands in for the CAN interface hardware.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace DsCanDriverShell
{
  public delegate bool ProcessCanMessageCb(CanMessage cm);

  public class CanMessage
  {
    public CanMessage(uint id, byte[] data)
    {
      Id = id;
      Data = data;
    }

    public uint Id { get; set; }
    public byte[] Data { get; set; }
    /// <summary>
    /// Time stamp in ms.
    /// </summary>
    public int Time { get; set; }

    /// <summary>
    /// Reads "&lt;id hex&gt; &lt;data bytes hex&gt;" from words[first] on; throws when they do not read.
    /// </summary>
    public static CanMessage Parse(string[] words, int first)
    {
      return new CanMessage(uint.Parse(words[first], NumberStyles.HexNumber),
        words.Skip(first + 1).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray());
    }

    public override string ToString()
    {
      return string.Format("{0:X3} {1}", Id, BitConverter.ToString(Data).Replace('-', ' '));
    }
  }

  public class CanInfo
  {
    public enum eBitrate { BR_1M = 1, BR_800k, BR_500k, BR_250k, BR_125k, BR_100k, BR_50k, BR_20k, BR_10k }
  }

  /// <summary>
  /// Stands in for the CAN interface hardware: one in-process bus. A frame sent by a CanIo on the bus
  /// reaches every other CanIo on the bus.
  /// </summary>
  public class CanIo
  {
    private static readonly List<CanIo> s_bus = new List<CanIo>();
    private static readonly Stopwatch s_clock = Stopwatch.StartNew();

    public CanIo(string instanceName, int channelId)
    {
      ChannelId = channelId;
    }

    public int ChannelId { get; private set; }
    public static int TimeMs { get { return (int)s_clock.ElapsedMilliseconds; } }

    internal ProcessCanMessageCb Receive { get; set; }

    internal bool OnBus
    {
      get { lock (s_bus) return s_bus.Contains(this); }
      set
      {
        lock (s_bus)
        {
          s_bus.Remove(this);
          if (value)
            s_bus.Add(this);
        }
      }
    }

    internal void Send(CanMessage cm)
    {
      CanIo[] others;
      lock (s_bus)
        others = s_bus.Where(io => io != this).ToArray();
      foreach (CanIo io in others)
        io.Receive(cm);
    }
  }

  public class CanControl
  {
    private CanIo m_canIo;
    private List<ProcessCanMessageCb> m_readMonitors = new List<ProcessCanMessageCb>();
    private List<ProcessCanMessageCb> m_writeMonitors = new List<ProcessCanMessageCb>();
    private bool m_started;
    private int m_readCount;
    private int m_writeCount;

    public CanControl(string instanceName, CanIo canIo)
    {
      InstanceName = instanceName;
      m_canIo = canIo;
      canIo.Receive = OnReceive;
    }

    public string InstanceName { get; private set; }
    public CanInfo.eBitrate Bitrate { get; private set; }
    public bool IsOnBus { get { return m_canIo.OnBus; } }
    public int ReadCount { get { return m_readCount; } }
    public int WriteCount { get { return m_writeCount; } }

    public void Start(CanInfo.eBitrate rate)
    {
      Bitrate = rate;
      m_started = true;
    }

    public void Stop()
    {
      GoOffBus();
      m_started = false;
    }

    public void GoOnBus()
    {
      m_canIo.OnBus = m_started;
    }

    public void GoOffBus()
    {
      m_canIo.OnBus = false;
    }

    /// <summary>
    /// A monitor that returns true consumes the frame: the monitors after it don't see it.
    /// </summary>
    public void AddCanReadMonitor(ProcessCanMessageCb cb)
    {
      m_readMonitors.Add(cb);
    }

    public void AddCanWriteMonitor(ProcessCanMessageCb cb)
    {
      m_writeMonitors.Add(cb);
    }

    /// <summary>
    /// Off the bus nothing is sent.
    /// </summary>
    public void Write(CanMessage cm)
    {
      if (!IsOnBus)
        return;
      cm.Time = CanIo.TimeMs;
      Interlocked.Increment(ref m_writeCount);
      Process(m_writeMonitors, cm);
      m_canIo.Send(cm);
    }

    private bool OnReceive(CanMessage cm)
    {
      Interlocked.Increment(ref m_readCount);
      Process(m_readMonitors, cm);
      return false;
    }

    private static void Process(List<ProcessCanMessageCb> monitors, CanMessage cm)
    {
      foreach (ProcessCanMessageCb monitor in monitors)
      {
        if (monitor(cm))
          return;
      }
    }
  }
}

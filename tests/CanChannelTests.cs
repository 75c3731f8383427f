/*
 * Builds channels for the other tests and checks how a frame written on one channel spreads to the
 * others. OnBus gives a started, on-bus channel, and Record gives a monitor that logs "name frame"
 * and returns its consume flag. The two tests compare that log with the monitors' expected order,
 * and with the channel states that let a frame through or keep it out.
 */
using System.Collections.Generic;
using DsCanDriverShell;
using Xunit;

namespace Tests
{
  public class CanChannelTests
  {
    public static CanControl OnBus(string name)
    {
      // The channel and its I/O object both take the test's name, so log lines and failures show
      // which channel is which.
      CanControl control = new CanControl(name, new CanIo(name, 0));
      control.Start(CanInfo.eBitrate.BR_500k);
      control.GoOnBus();
      return control;
    }

    /// <summary>
    /// The returned bool is what the channel reads as "consumed": the second test expects a true
    /// result to keep later read monitors from seeing the frame.
    /// </summary>
    public static ProcessCanMessageCb Record(List<string> log, string name, bool consume = false)
    {
      return cm => { log.Add(name + " " + cm); return consume; };
    }

    [Fact]
    public void FrameReachesTheOtherChannelsReadMonitorsAndTheWritersWriteMonitor()
    {
      List<string> log = new List<string>();
      CanControl a = OnBus("A"), b = OnBus("B");
      a.AddCanReadMonitor(Record(log, "A read"));
      a.AddCanWriteMonitor(Record(log, "A write"));
      b.AddCanReadMonitor(Record(log, "B read 1"));
      b.AddCanReadMonitor(Record(log, "B read 2"));

      // Frames print as the id in three hex digits, then each data byte in two. The log expects
      // the writer's write monitor first, then both of B's read monitors in the order they were
      // added, and nothing from A's own read monitor.
      a.Write(new CanMessage(0x123, new byte[] { 1, 0xAB }));
      a.Stop();
      b.Stop();

      Assert.Equal(new[] { "A write 123 01 AB", "B read 1 123 01 AB", "B read 2 123 01 AB" }, log);
      Assert.Equal(1, a.WriteCount);
      Assert.Equal(1, b.ReadCount);
    }

    [Fact]
    public void OffBusChannelNeitherSendsNorReceivesAndAConsumedFrameStops()
    {
      List<string> log = new List<string>();
      CanControl a = OnBus("A"), b = OnBus("B");
      a.AddCanReadMonitor(Record(log, "A"));
      b.AddCanReadMonitor(Record(log, "B 1", true));
      b.AddCanReadMonitor(Record(log, "B 2"));

      // Traced step by step: frame 1 finds B off bus, and frame 2 is written by B while off bus.
      // Frame 3 comes after B was stopped and put back on bus without a new Start. Only frame 4,
      // after Start and GoOnBus, reaches B.
      b.GoOffBus();
      a.Write(new CanMessage(1, new byte[0]));
      b.Write(new CanMessage(2, new byte[0]));
      b.Stop();
      b.GoOnBus();
      a.Write(new CanMessage(3, new byte[0]));
      // B now runs at 250k while A stays at 500k, yet the expected log still shows frame 4
      // arriving.
      b.Start(CanInfo.eBitrate.BR_250k);
      b.GoOnBus();
      a.Write(new CanMessage(4, new byte[0]));
      a.Stop();
      b.Stop();

      // Only "B 1" appears, because it consumes frame 4 before "B 2" is called, and A never
      // receives B's frame 2.
      Assert.Equal(new[] { "B 1 004 " }, log);
    }
  }
}

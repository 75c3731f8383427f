/*
 * Writes a two-channel log, appends a bad line and a hand-written frame, then plays the file back.
 * The test expects each channel's START_PLAYBACK action first, then each frame delivered to the
 * callback of its logged channel in file order, with the bad line skipped, and STOP_PLAYBACK last.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DsCanDriverShell;
using DsCanLib;
using Quavoria.DsCanLib.Playback;
using Xunit;

namespace Tests
{
  public class LogPlaybackTests
  {
    [Fact]
    public async Task LoggedFramesPlayBackToTheirChannelsInOrderAndABadLineIsSkipped()
    {
      CanLogWriter writer = new CanLogWriter();
      writer.ChannelCallback(0)(new CanMessage(0x100, new byte[] { 1 }) { Time = 1000 });
      writer.ChannelCallback(1)(new CanMessage(0x200, new byte[] { 2, 0xA3 }) { Time = 1100 });
      writer.Close();
      // The appended frame line gives time 1200, channel 0, id 300 and no data, which the expected
      // log shows as "0 300 ".
      File.AppendAllText(writer.FileName, "not a frame\n1200 0 300\n");
      List<string> log = new List<string>();
      PlaybackController playback = new PlaybackController();
      playback.AddChannel(0, CanChannelTests.Record(log, "0"), action => log.Add("0 " + action));
      playback.AddChannel(1, CanChannelTests.Record(log, "1"), action => log.Add("1 " + action));

      Stopwatch clock = Stopwatch.StartNew();
      await playback.Start(writer.FileName);

      Assert.Equal(new[] { "0 START_PLAYBACK", "1 START_PLAYBACK", "0 100 01", "1 200 02 A3", "0 300 ", "0 STOP_PLAYBACK", "1 STOP_PLAYBACK" }, log);
      // The logged times run from 1000 to 1200, so pacing playback by them takes at least 200 ms.
      Assert.True(clock.ElapsedMilliseconds >= 200);
    }
  }
}

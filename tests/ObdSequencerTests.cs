/*
 * Exercises the OBD tester, the vehicle simulator and the sequencer on channels that a separate
 * listener channel watches. Tester requests go out on the OBD-II functional id 7DF as single
 * frames with length, mode 01 and PID (0C engine speed, 0D vehicle speed). The simulator answers
 * on 7E8 with mode 41. The sequencer test checks that steps are sent sorted by time, relative to
 * the latest START_SEQUENCE, and only while the timer runs.
 */
using System.Collections.Generic;
using System.Threading;
using DsCanDriverShell;
using Quavoria.DsCanLib.OBD;
using Quavoria.DsCanLib.Sequencer;
using Quavoria.Project;
using Xunit;

namespace Tests
{
  public class ObdSequencerTests
  {
    [Fact]
    public void TesterAsksInTurnAndOnlyAnActiveSimulatorAnswers()
    {
      List<string> log = new List<string>();
      CanControl testerChannel = CanChannelTests.OnBus("Tester"), listener = CanChannelTests.OnBus("Listener");
      listener.AddCanReadMonitor(CanChannelTests.Record(log, "L"));
      OBDTester tester = new OBDTester("ObdTest", testerChannel, null);
      tester.SetTimer(50);
      tester.StartTimer();
      // The 2000 ms timeout makes a silent tester fail the assertion instead of hanging. Only the
      // first two frames are compared, since more may arrive before Shutdown.
      SpinWait.SpinUntil(() => log.Count >= 2, 2000);
      tester.Shutdown();
      testerChannel.Stop();
      Assert.Equal(new[] { "L 7DF 02 01 0C 00 00 00 00 00", "L 7DF 02 01 0D 00 00 00 00 00" }, log.GetRange(0, 2));

      log.Clear();
      CanControl simulatorChannel = CanChannelTests.OnBus("Simulator");
      OBDVehicleSimulator simulator = new OBDVehicleSimulator("ObdTest", simulatorChannel);
      // This request comes before Active is set, and the expected log holds just two answers, so
      // an inactive simulator stays silent.
      listener.Write(new CanMessage(OBDTester.REQUEST_ID, new byte[] { 2, 1, 0x0C, 0, 0, 0, 0, 0 }));
      simulator.Active = true;
      listener.Write(new CanMessage(OBDTester.REQUEST_ID, new byte[] { 2, 1, 0x0C, 0, 0, 0, 0, 0 }));
      listener.Write(new CanMessage(OBDTester.REQUEST_ID, new byte[] { 2, 1, 0x0D, 0, 0, 0, 0, 0 }));
      listener.Stop();
      simulatorChannel.Stop();
      // Engine speed answer: A = 0C and B = 80 give (256 * 12 + 128) / 4 = 800 rpm. The speed
      // answer has A = 00, which is 0 km/h.
      Assert.Equal(new[] { "L 7E8 04 41 0C 0C 80 00 00 00", "L 7E8 03 41 0D 00 00 00 00 00" }, log);
    }

    [Fact]
    public void SequencerSendsItsStepsInOrderAtTheirTimesOnlyWhileItsTimerRuns()
    {
      // ReadSteps sorts the steps by time, so the 0 ms step goes first. The bad line is reported
      // through UiMessage and skipped.
      ApplicationFile.SeaDict["SequencerTest.Sequence"] = "100 200 01 02\nnot a step\n0 100 AA";
      List<CanMessage> frames = new List<CanMessage>();
      CanControl sender = CanChannelTests.OnBus("Sender"), receiver = CanChannelTests.OnBus("Receiver");
      receiver.AddCanReadMonitor(cm => { frames.Add(cm); return false; });
      SequencerController sequencer = new SequencerController("SequencerTest", sender);

      // Without a running timer OnTick is never called, so this start sends nothing.
      sequencer.OnControlAction(SequencerController.eControlAction.START_SEQUENCE);
      Thread.Sleep(150);
      Assert.Empty(frames);

      sequencer.StartTimer();
      int start = CanIo.TimeMs;
      // Restarting here resets the clock that was started 150 ms earlier. Without it both steps
      // would already be due and go out at once.
      sequencer.OnControlAction(SequencerController.eControlAction.START_SEQUENCE);
      SpinWait.SpinUntil(() => frames.Count >= 2, 2000);
      sequencer.Shutdown();
      sender.Stop();
      receiver.Stop();
      Assert.Equal(new[] { "100 AA", "200 01 02" }, frames.ConvertAll(f => f.ToString()));
      // The second step is due 100 ms after the restart, and start was read before it, so the gap
      // must be at least 100.
      Assert.True(frames[1].Time - start >= 100);
    }
  }
}

using System.Collections.Generic;
using System.Windows.Controls;
using DsCanAnalysis;
using DsCanLib;
using Quavoria.Project;
using Quavoria.WpfTools.Monitor;

namespace CanSnoop.CanChannel
{
  /// <summary>
  /// The two CAN channels, CAN1 and CAN2, with their panels and the run's log file.
  /// </summary>
  public class ChannelContainer
  {
    private CanLogWriter m_logWriter = new CanLogWriter();

    public ChannelContainer(StackPanel channelPanel, TsMonitor viewMonitor, StackPanel digInstrumentPanel,
      OnManagedCanMessageDecodedCb onDecodedCb)
    {
      // the channels' settings errors are shown in the monitor, as DbcToXml shows them in its log
      UiMessage.AttachMessageMonitor((text, style) => viewMonitor.PrintLine(UiMessage.MessageType(style) + " " + text));
      Channels = new List<ChannelProcessingCtrl>();
      for (int channelId = 0; channelId < 2; channelId++)
      {
        ChannelProcessingCtrl channel = new ChannelProcessingCtrl(channelId, "CAN" + (channelId + 1), viewMonitor,
          digInstrumentPanel, onDecodedCb, m_logWriter.ChannelCallback(channelId));
        ProcessActivationUC view = new ProcessActivationUC();
        view.Bind(channel);
        channelPanel.Children.Add(view);
        channel.ActivateSequencers();
        Channels.Add(channel);
      }
    }

    public List<ChannelProcessingCtrl> Channels { get; private set; }

    public void OnPauseMonitorCommand(bool paused)
    {
      Channels.ForEach(channel => channel.OnPauseMonitorCommand(paused));
    }

    public void ShutDown()
    {
      Channels.ForEach(channel => channel.ShutDown());
      m_logWriter.Close();
    }
  }
}

/*
 * Runs the status line: InitView shows user and project, and InitMonitor gives each channel's
 * playback callbacks to the playback controller, keyed by channel id, then starts a one-second
 * timer that rewrites every channel's bus state and frame counts. The playback button stops a
 * running playback, or lets the user pick a log file, saves the choice and plays it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CanSnoop.CanChannel;
using Quavoria.DsCanLib.Playback;
using Quavoria.IO;
using Quavoria.Project;

namespace CanSnoop.SnoopStatus
{
  /// <summary>
  /// The status line: user and project, each channel's state, and the playback of a log file.
  /// </summary>
  public partial class SnoopStatusContainer : UserControl
  {
    private DispatcherTimer m_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    private PlaybackController m_playback = new PlaybackController();
    /// <summary>
    /// Starts completed, so the first click browses for a file; each Start replaces it, and until
    /// that task ends a click only cancels the playback.
    /// </summary>
    private Task m_playing = Task.CompletedTask;
    /// <summary>
    /// Only InitMonitor creates this, so InitMonitor must run before the playback button is used.
    /// </summary>
    private FileName m_playbackFile;

    public SnoopStatusContainer()
    {
      InitializeComponent();
    }

    public void InitView()
    {
      UserProject.Text = ApplicationSeaBase.TheBaseApplicationSea.User + " / " + ApplicationSeaBase.TheBaseApplicationSea.Project;
    }

    public void InitMonitor(ChannelContainer container)
    {
      m_playbackFile = new FileName("PlaybackFile") { Filter = "CAN log (*.log)|*.log" };
      foreach (ChannelProcessingCtrl channel in container.Channels)
        m_playback.AddChannel(channel.TheCanIo.ChannelId, channel.OnCanPlaybackMessage, channel.OnPlaybackActionCb);
      m_timer.Tick += (sender, e) => ChannelState.Text = string.Join("   ", container.Channels.Select(c => string.Format(
        "{0}: {1}, read {2}, written {3}", c.TheCanControl.InstanceName, c.TheCanControl.IsOnBus ? "on bus" : "off bus",
        c.TheCanControl.ReadCount, c.TheCanControl.WriteCount)));
      m_timer.Start();
    }

    public void ShutDown()
    {
      m_timer.Stop();
      m_playback.Stop();
    }

    private void PlaybackButton_Click(object sender, RoutedEventArgs e)
    {
      if (!m_playing.IsCompleted)
        m_playback.Stop();
      else if (m_playbackFile.Browse())
      {
        m_playbackFile.Serialize();
        m_playing = m_playback.Start(m_playbackFile.Name);
      }
    }
  }
}

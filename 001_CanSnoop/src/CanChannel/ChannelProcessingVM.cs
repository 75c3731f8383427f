/*
 * Keeps a channel panel's eight switches as JSON text in the application settings, under the
 * channel's name. Create restores them, or leaves all of them off when nothing is stored, and
 * Serialize writes them back under the same name.
 */
using System.Text.Json;
using Quavoria.Project;

namespace CanSnoop.CanChannel
{
  /// <summary>
  /// The saved state of a channel's panel, kept in the settings under the channel's name.
  /// </summary>
  public class ChannelProcessingVM
  {
    /// <summary>
    /// Only Create sets this, after deserializing, because the serializer skips private fields.
    /// </summary>
    private string m_instanceName;

    public bool CanBusEnabled { get; set; }
    public bool ReadMonitorActive { get; set; }
    public bool WriteMonitorActive { get; set; }
    public bool ObdTimerActive { get; set; }
    public bool SequencerTimerActive { get; set; }
    public bool DecoderMonitorActive { get; set; }
    public bool DecoderActive { get; set; }
    public bool VehicleSimulatorActive { get; set; }

    public static ChannelProcessingVM Create(string instanceName)
    {
      string text;
      ChannelProcessingVM vm = ApplicationFile.SeaDict.TryGetValue(instanceName, out text)
        ? JsonSerializer.Deserialize<ChannelProcessingVM>(text) : new ChannelProcessingVM();
      vm.m_instanceName = instanceName;
      return vm;
    }

    public void Serialize()
    {
      ApplicationFile.SeaDict[m_instanceName] = JsonSerializer.Serialize(this);
    }
  }
}

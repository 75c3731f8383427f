/*
 * Checks that a channel's switches are written to the settings file and read back under that
 * channel's name only. CAN1's state goes through Serialize and PersistData.StoreToMedium, the
 * dictionary is emptied and reloaded from the file, and CAN1 and CAN2 are then built again. CAN2
 * and the untouched read monitor switch must come back false.
 */
using CanSnoop.CanChannel;
using Quavoria.Project;
using Xunit;

namespace Tests
{
  public class CanSnoopTests
  {
    [Fact]
    public void ChannelStateSurvivesStoreAndReloadForItsChannelOnly()
    {
      // The settings dictionary is static and shared by all tests, so entries left by other tests
      // are dropped first.
      ApplicationFile.SeaDict.Clear();
      // Besides loading, this call sets the file name that ApplicationFile.Store later saves to,
      // so it must come before StoreToMedium.
      ApplicationFile.InsertXmlProjectFileIntoDict("TestChannels", ApplicationFile.SeaDict);
      ChannelProcessingVM saved = ChannelProcessingVM.Create("CAN1");
      saved.CanBusEnabled = true;
      saved.DecoderActive = true;
      saved.Serialize();
      PersistData.StoreToMedium();
      ApplicationFile.SeaDict.Clear();

      ApplicationFile.InsertXmlProjectFileIntoDict("TestChannels", ApplicationFile.SeaDict);
      ChannelProcessingVM can1 = ChannelProcessingVM.Create("CAN1");
      ChannelProcessingVM can2 = ChannelProcessingVM.Create("CAN2");

      Assert.True(can1.CanBusEnabled && can1.DecoderActive && !can1.ReadMonitorActive);
      Assert.False(can2.CanBusEnabled || can2.DecoderActive);
    }
  }
}

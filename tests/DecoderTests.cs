/*
 * Runs the decoder end to end on the converted DBC: XML written to a temp file, decoder settings
 * saved under "DecoderTest", then a decoder created from them. Each settings line is "<app signal
 * id> Message.Signal", and one of them names a signal that doesn't exist. The callback records
 * data id, app signal id, value and time for every decoded signal.
 */
using System.Collections.Generic;
using System.IO;
using DsCanAnalysis;
using DsCanDriverShell;
using Quavoria.CanDbcLib;
using Quavoria.DsCanLib.DecoderSettings;
using Quavoria.IO;
using Xunit;

namespace Tests
{
  public class DecoderTests
  {
    [Fact]
    public void DecoderDecodesTheChosenSignalsOfAConvertedDbc()
    {
      XmlFileWriter writer = new XmlFileWriter("TestXml");
      writer.FileName.Name = Path.GetTempFileName();
      writer.Write(new ConvertFromDbc(null).Convert(DbcToXmlTests.WriteDbc(DbcToXmlTests.Dbc), false, false, null));
      DbcDecoderSettings settings = new DbcDecoderSettings("DecoderTest");
      settings.XmlFile.Name = writer.FileName.Name;
      // The expected output gives Temp data id 1 although it is the third line, so data ids count
      // only the signals that were found. The app signal id is the number written before the name.
      settings.Signals = "0 EngineData.Rpm\n1 EngineData.Unknown\n10 EngineData.Temp";
      settings.Serialize();
      List<string> decoded = new List<string>();
      MDbcDecoder decoder = new MDbcDecoder("DecoderTest", (dataId, appSignalId, value, time) => decoded.Add(dataId + " " + appSignalId + " " + value + " " + time));
      decoder.Create();

      // Rpm, Intel, bits 0..15: bytes 40 1F give 0x1F40 = 8000, and 8000 * 0.25 = 2000. Temp,
      // Motorola, start bit 23, 12 bits: FF and the high nibble E of E0 give 0xFFE, which as
      // signed 12 bits is -2, and -2 + (-40) = -42. Both take the frame's Time 1234.
      decoder.Decode(new CanMessage(256, new byte[] { 0x40, 0x1F, 0xFF, 0xE0, 0, 0, 0, 0 }) { Time = 1234 });
      // Message 512 has no chosen signal, so this frame is expected to add nothing.
      decoder.Decode(new CanMessage(512, new byte[] { 0x40, 0x1F }));

      Assert.Equal(new[] { "0 0 2000 1234", "1 10 -42 1234" }, decoded);
    }
  }
}

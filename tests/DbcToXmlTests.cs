/*
 * Converts a small DBC text to XML and checks the result, along with the command line's debug
 * switch and a file name kept in the settings. The assembly attribute runs all tests one at a
 * time, which the tests need because they share the static settings dictionary and its file.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DbcToXml;
using Quavoria.CanDbcLib;
using Quavoria.IO;
using Quavoria.Project;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  public class DbcToXmlTests
  {
    public const string Dbc = @"VERSION """"
BU_: Engine Dash
BO_ 256 EngineData: 8 Engine
 SG_ Rpm : 0|16@1+ (0.25,0) [0|16000] ""rpm"" Dash
 SG_ Temp m1 : 23|12@0- (1,-40) [-40|215] ""degC"" Dash,Engine
BO_ 512 Speed: 2 Dash
 SG_ Speed : 7|16@0+ (0.01,0) [0|300] ""km/h"" Engine
CM_ SG_ 256 Rpm ""engine speed"";
";

    /// <summary>
    /// The FileName constructor first looks up "TestDbc" in the settings, then the name is replaced
    /// with a fresh temp file holding the text.
    /// </summary>
    public static ReadDbcFile WriteDbc(string text)
    {
      ReadDbcFile file = new ReadDbcFile("TestDbc");
      file.FileName.Name = Path.GetTempFileName();
      File.WriteAllText(file.FileName.Name, text);
      return file;
    }

    /// <summary>
    /// The test expects unknown switches such as -x or -? to leave DebugMode false without an
    /// exception escaping the constructor.
    /// </summary>
    [Theory]
    [InlineData("-d", true)]
    [InlineData("/d", true)]
    [InlineData("-x", false)]
    [InlineData("-?", false)]
    public void CommandLineSetsDebugModeOnlyForD(string arg, bool debugMode)
    {
      Assert.Equal(debugMode, new CommandLine(new[] { arg }).DebugMode);
    }

    [Fact]
    public void ConvertReadsNodesMessagesAndSignals()
    {
      XElement root = new ConvertFromDbc(null).Convert(WriteDbc(Dbc), false, false, null);

      // Nodes keep the order of the BU_ line.
      Assert.Equal(new[] { "Engine", "Dash" }, root.Elements("Node").Select(n => (string)n.Attribute("Name")));
      XElement[] messages = root.Elements("Message").ToArray();
      Assert.Equal(2, messages.Length);
      // Message attributes come in the order id, name, length in bytes, sender.
      Assert.Equal(new[] { "256", "EngineData", "8", "Engine" }, messages[0].Attributes().Select(a => a.Value));
      Assert.Equal(new[] { "512", "Speed", "2", "Dash" }, messages[1].Attributes().Select(a => a.Value));
      XElement[] signals = messages[0].Elements("Signal").ToArray();
      // Signal attributes come in the order name, start bit, length, byte order, signed, factor,
      // offset, min, max, unit, receivers. Temp's "m1" marker doesn't appear among them.
      Assert.Equal(new[] { "Rpm", "0", "16", "Intel", "false", "0.25", "0", "0", "16000", "rpm", "Dash" },
        signals[0].Attributes().Select(a => a.Value));
      Assert.Equal(new[] { "Temp", "23", "12", "Motorola", "true", "1", "-40", "-40", "215", "degC", "Dash,Engine" },
        signals[1].Attributes().Select(a => a.Value));
      Assert.Equal("Motorola", (string)messages[1].Element("Signal").Attribute("ByteOrder"));
    }

    [Fact]
    public void ConvertGivesNullForMalformedSignal()
    {
      // The stray "|" breaks only the Rpm line, yet the whole conversion is expected to give null
      // rather than skip that signal.
      string dbc = Dbc.Replace("0|16@1+", "0|16@1+ |");
      Assert.Null(new ConvertFromDbc(null).Convert(WriteDbc(dbc), false, false, null));
    }

    [Fact]
    public void FileNameSurvivesStoreAndReload()
    {
      // The dictionary isn't cleared first, so entries from earlier tests are stored too, and the
      // test checks only its own key.
      ApplicationFile.InsertXmlProjectFileIntoDict("TestSettings", ApplicationFile.SeaDict);
      FileName fileName = new FileName("TestFile");
      fileName.Name = "car.dbc";
      fileName.Serialize();
      PersistData.StoreToMedium();
      ApplicationFile.SeaDict.Clear();

      ApplicationFile.InsertXmlProjectFileIntoDict("TestSettings", ApplicationFile.SeaDict);

      // A new FileName reads its name from the reloaded dictionary in its constructor, so this
      // checks the whole path: Serialize, file, reload.
      Assert.Equal("car.dbc", new FileName("TestFile").Name);
    }
  }
}

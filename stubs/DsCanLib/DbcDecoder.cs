// Stands in for the maker's DBC decoder: decodes the chosen signals of the XML database that DbcToXml stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DsCanDriverShell;
using Quavoria.DsCanLib.DecoderSettings;
using Quavoria.DsCanLib.Utils;
using Quavoria.IO;
using Quavoria.Project;
using Quavoria.WpfTools.Tools;

namespace DsCanAnalysis
{
  public delegate void OnManagedCanMessageDecodedCb(int dataId, int appSignalId, float value, int time);

  public class DbcSignal
  {
    private int m_startBit;
    private int m_length;
    private bool m_motorola;
    private bool m_signed;
    private double m_factor;
    private double m_offset;

    public DbcSignal(int dataId, int appSignalId, XElement signal)
    {
      DataId = dataId;
      AppSignalId = appSignalId;
      MessageId = (uint)signal.Parent.Attribute("Id");
      Name = (string)signal.Attribute("Name");
      Minimum = (double)signal.Attribute("Minimum");
      Maximum = (double)signal.Attribute("Maximum");
      Unit = (string)signal.Attribute("Unit");
      m_startBit = (int)signal.Attribute("StartBit");
      m_length = (int)signal.Attribute("Length");
      m_motorola = (string)signal.Attribute("ByteOrder") == "Motorola";
      m_signed = (bool)signal.Attribute("Signed");
      m_factor = (double)signal.Attribute("Factor");
      m_offset = (double)signal.Attribute("Offset");
    }

    public int DataId { get; private set; }
    public int AppSignalId { get; private set; }
    public uint MessageId { get; private set; }
    public string Name { get; private set; }
    public double Minimum { get; private set; }
    public double Maximum { get; private set; }
    public string Unit { get; private set; }

    /// <summary>
    /// Intel: the start bit is the lowest bit. Motorola: the start bit is the highest bit, numbered
    /// within its byte from the lowest.
    /// </summary>
    public float Decode(byte[] data)
    {
      ulong frame = 0;
      for (int i = 0; i < data.Length && i < 8; i++)
        frame |= (ulong)data[i] << (m_motorola ? 56 - 8 * i : 8 * i);
      int shift = m_motorola ? 64 - (m_startBit / 8 * 8 + 7 - m_startBit % 8) - m_length : m_startBit;
      ulong top = frame >> shift << (64 - m_length);
      long raw = m_signed ? (long)top >> (64 - m_length) : (long)(top >> (64 - m_length));
      return (float)(raw * m_factor + m_offset);
    }
  }

  public class MDbcDecoder
  {
    private string m_instanceName;
    private OnManagedCanMessageDecodedCb m_cb;
    private Action m_onModification;

    public MDbcDecoder(string instanceName, OnManagedCanMessageDecodedCb cb)
    {
      m_instanceName = instanceName;
      m_cb = cb;
      Signals = new List<DbcSignal>();
    }

    public List<DbcSignal> Signals { get; private set; }

    /// <summary>
    /// Loads the saved settings: one line a signal, "&lt;app signal id&gt; &lt;message&gt;.&lt;signal&gt;".
    /// </summary>
    public void Create()
    {
      DbcDecoderSettings settings = new DbcDecoderSettings(m_instanceName);
      List<DbcSignal> signals = new List<DbcSignal>();
      if (File.Exists(settings.XmlFile.Name))
      {
        XElement xml = XElement.Load(settings.XmlFile.Name);
        foreach (string line in settings.Signals.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
          string[] words = line.Split(' ', 2);
          XElement signal = xml.Elements("Message").Elements("Signal").FirstOrDefault(s => FullName(s) == words.Last());
          int appSignalId;
          if (signal == null || !int.TryParse(words[0], out appSignalId))
            UiMessage.Display(m_instanceName + " decoder: no signal " + line, UiMessage.eType.ERROR);
          else
            signals.Add(new DbcSignal(signals.Count, appSignalId, signal));
        }
      }
      Signals = signals;
    }

    public void RegisterOnDecoderModification(Action handler)
    {
      m_onModification += handler;
    }

    public void Decode(CanMessage cm)
    {
      foreach (DbcSignal signal in Signals)
      {
        if (signal.MessageId == cm.Id)
          m_cb(signal.DataId, signal.AppSignalId, signal.Decode(cm.Data), cm.Time);
      }
    }

    public void ChangeSettings(List<AppSignal> appSignals)
    {
      DbcDecoderSettings settings = new DbcDecoderSettings(m_instanceName);
      settings.XmlFile.Filter = "XML database (*.xml)|*.xml";
      if (!settings.XmlFile.Browse())
        return;
      string help = "One line a signal: <app signal id> <message>.<signal>\nApp signals: "
        + string.Join(", ", appSignals.Select(a => string.Format("{0} {1} [{2}]", a.Id, a.Name, a.Unit)))
        + "\nSignals: " + string.Join(", ", XElement.Load(settings.XmlFile.Name).Elements("Message").Elements("Signal").Select(FullName));
      string text = TextSettingsDialog.Edit(m_instanceName + " Decoder Settings", help, settings.Signals);
      if (text == null)
        return;
      settings.Signals = text;
      settings.Serialize();
      Create();
      if (m_onModification != null)
        m_onModification();
    }

    private static string FullName(XElement signal)
    {
      return (string)signal.Parent.Attribute("Name") + "." + (string)signal.Attribute("Name");
    }
  }
}

namespace Quavoria.DsCanLib.DecoderSettings
{
  /// <summary>
  /// The decoder's saved settings: the XML database and the chosen signals.
  /// </summary>
  public class DbcDecoderSettings
  {
    private string m_key;

    public DbcDecoderSettings(string instanceName)
    {
      m_key = instanceName + ".DecoderSignals";
      XmlFile = new FileName(instanceName + ".DecoderXml");
      Signals = ApplicationFile.SeaDict.GetValueOrDefault(m_key, "");
    }

    public FileName XmlFile { get; private set; }
    public string Signals { get; set; }

    public void Serialize()
    {
      XmlFile.Serialize();
      ApplicationFile.SeaDict[m_key] = Signals;
    }
  }
}

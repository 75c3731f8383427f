// Stands in for the maker's project library: the settings dictionary with its file, and the UI messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Quavoria.Project
{
  public static class ApplicationFile
  {
    public static readonly Dictionary<string, string> SeaDict = new Dictionary<string, string>();

    private static string m_fileName;

    /// <summary>
    /// Reads &lt;name&gt;.xml from the program's folder into dict; a missing file is an empty start.
    /// </summary>
    public static void InsertXmlProjectFileIntoDict(string name, Dictionary<string, string> dict)
    {
      m_fileName = Path.Combine(AppContext.BaseDirectory, name + ".xml");
      if (!File.Exists(m_fileName))
        return;
      foreach (XElement entry in XElement.Load(m_fileName).Elements("Entry"))
        dict[(string)entry.Attribute("Key")] = entry.Value;
    }

    internal static void Store()
    {
      new XElement("Settings", SeaDict.Select(e => new XElement("Entry", new XAttribute("Key", e.Key), e.Value))).Save(m_fileName);
    }
  }

  public static class PersistData
  {
    public static void StoreToMedium()
    {
      ApplicationFile.Store();
    }
  }

  public class ApplicationSeaBase
  {
    public static readonly ApplicationSeaBase TheBaseApplicationSea = new ApplicationSeaBase();

    public string User { get; set; }
    public string Project { get; set; }
  }

  public static class UiMessage
  {
    public enum eType { INFO, ERROR }

    public delegate void OnUiMessageDelegate(string text, int style);

    private static OnUiMessageDelegate m_monitors;

    public static void AttachMessageMonitor(OnUiMessageDelegate monitor)
    {
      m_monitors += monitor;
    }

    /// <summary>
    /// Hands the text to every attached monitor, or to the console while none is attached.
    /// </summary>
    public static void Display(string text, eType type)
    {
      if (m_monitors != null)
        m_monitors(text, (int)type);
      else
        Console.WriteLine(MessageType((int)type) + " " + text);
    }

    public static string MessageType(int style)
    {
      return ((eType)style).ToString();
    }
  }
}

// Stands in for the maker's file helpers: a file name kept in the settings, and XML files.
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Win32;
using Quavoria.Project;

namespace Quavoria.IO
{
  public class FileName
  {
    private string m_key;

    public FileName(string key)
    {
      m_key = key;
      Name = ApplicationFile.SeaDict.GetValueOrDefault(key, "");
    }

    public string Name { get; set; }
    public string Filter { get; set; }

    public bool Browse()
    {
      OpenFileDialog dialog = new OpenFileDialog { Filter = Filter, FileName = Name };
      if (dialog.ShowDialog() != true)
        return false;
      Name = dialog.FileName;
      return true;
    }

    public void Serialize()
    {
      ApplicationFile.SeaDict[m_key] = Name;
    }
  }

  public class XmlFileWriter
  {
    public XmlFileWriter(string key) { FileName = new FileName(key); }
    public FileName FileName { get; private set; }
    public void Write(XElement root) { root.Save(FileName.Name); }
  }

  public class XmlFileReader
  {
    public XmlFileReader(string key) { FileName = new FileName(key); }
    public FileName FileName { get; private set; }
    public XElement Read() { return XElement.Load(FileName.Name); }
  }
}

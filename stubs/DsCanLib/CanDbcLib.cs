// Stands in for the maker's DBC library: converts a DBC file to the XML that the decoder reads.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Quavoria.IO;
using Quavoria.Project;
using Quavoria.WpfTools.Monitor;

namespace Quavoria.CanDbcLib
{
  public class ReadDbcFile
  {
    public ReadDbcFile(string key) { FileName = new FileName(key); }
    public FileName FileName { get; private set; }
  }

  public class ConvertFromDbc
  {
    public delegate void ShowTree(XElement root);

    // names, numbers, quoted strings and single punctuation marks
    private static readonly Regex s_token = new Regex(@"(?<s>""[^""]*"")|(?<N>[-+]?\d+(\.\d*)?([eE][-+]?\d+)?)|(?<a>\w+)|\S");
    // statement shapes: a quoted string is 's', a number 'N', a name 'a', punctuation stands for itself
    private static readonly Regex s_nodes = new Regex(@"^a:a*$");
    private static readonly Regex s_message = new Regex(@"^aNa:Na$");
    private static readonly Regex s_signal = new Regex(@"^aaa?:N\|N@N[+-]\(N,N\)\[N\|N\]s(a(,a)*)?$");

    private TsMonitor m_monitor;

    public ConvertFromDbc(TsMonitor monitor)
    {
      m_monitor = monitor;
    }

    /// <summary>
    /// Reads BU_, BO_ and SG_ and passes over every other statement; null when a statement does
    /// not read.
    /// </summary>
    public XElement Convert(ReadDbcFile file, bool showTokens, bool showTree, ShowTree showTreeCb)
    {
      string name = file.FileName.Name;
      if (!File.Exists(name))
      {
        UiMessage.Display("no DBC file " + name, UiMessage.eType.ERROR);
        return null;
      }
      XElement root = new XElement("Dbc", new XAttribute("File", Path.GetFileName(name)));
      XElement message = null;
      int messages = 0, signals = 0, lineNumber = 0;
      foreach (string line in File.ReadLines(name))
      {
        lineNumber++;
        List<Match> matches = s_token.Matches(line).ToList();
        List<string> t = matches.Select(m => m.Value).ToList();
        if (showTokens)
          t.ForEach(token => m_monitor.PrintLine(lineNumber + ": " + token));
        if (t.Count == 0)
          continue;
        string shape = string.Concat(matches.Select(m => new[] { "s", "N", "a" }.FirstOrDefault(g => m.Groups[g].Success) ?? m.Value));
        if (t[0] == "BU_" && s_nodes.IsMatch(shape))
          root.Add(t.Skip(2).Select(n => new XElement("Node", new XAttribute("Name", n))));
        else if (t[0] == "BO_" && s_message.IsMatch(shape))
        {
          message = new XElement("Message", new XAttribute("Id", t[1]), new XAttribute("Name", t[2]),
            new XAttribute("Dlc", t[4]), new XAttribute("Sender", t[5]));
          root.Add(message);
          messages++;
        }
        else if (t[0] == "SG_" && s_signal.IsMatch(shape) && message != null)
        {
          int o = t[2] == ":" ? 0 : 1; // an optional multiplexer mark stands before ':'
          message.Add(new XElement("Signal", new XAttribute("Name", t[1]),
            new XAttribute("StartBit", t[3 + o]), new XAttribute("Length", t[5 + o]),
            new XAttribute("ByteOrder", t[7 + o] == "1" ? "Intel" : "Motorola"), new XAttribute("Signed", t[8 + o] == "-"),
            new XAttribute("Factor", t[10 + o]), new XAttribute("Offset", t[12 + o]),
            new XAttribute("Minimum", t[15 + o]), new XAttribute("Maximum", t[17 + o]),
            new XAttribute("Unit", t[19 + o].Trim('"')), new XAttribute("Receivers", string.Concat(t.Skip(20 + o)))));
          signals++;
        }
        else if (t[0] == "BU_" || t[0] == "BO_" || t[0] == "SG_")
        {
          UiMessage.Display(string.Format("line {0}: cannot read {1}", lineNumber, line.Trim()), UiMessage.eType.ERROR);
          return null;
        }
      }
      UiMessage.Display(string.Format("converted {0} messages and {1} signals", messages, signals), UiMessage.eType.INFO);
      if (showTree)
        showTreeCb(root);
      return root;
    }
  }
}

// Stands in for the maker's thread-safe text monitor.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Quavoria.WpfTools.Monitor
{
  public class TsMonitor
  {
    public enum eQueueLength { SHORT = 500, LONG = 5000 }

    private Dispatcher m_dispatcher;
    private TextBox m_textBox;
    private Queue<string> m_lines = new Queue<string>();

    public TsMonitor(Dispatcher dispatcher, TextBox textBox)
    {
      m_dispatcher = dispatcher;
      m_textBox = textBox;
      QueueLength = eQueueLength.SHORT;
    }

    /// <summary>
    /// How many lines the box keeps.
    /// </summary>
    public eQueueLength QueueLength { get; set; }

    /// <summary>
    /// Callable from any thread: the line reaches the box through the dispatcher.
    /// </summary>
    public void PrintLine(string text)
    {
      m_dispatcher.BeginInvoke(new Action(() =>
      {
        m_lines.Enqueue(text);
        while (m_lines.Count > (int)QueueLength)
          m_lines.Dequeue();
        m_textBox.Text = string.Join(Environment.NewLine, m_lines);
        m_textBox.ScrollToEnd();
      }));
    }

    public void Clear()
    {
      m_dispatcher.BeginInvoke(new Action(() =>
      {
        m_lines.Clear();
        m_textBox.Clear();
      }));
    }
  }
}

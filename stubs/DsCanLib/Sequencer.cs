// Stands in for the maker's sequencer: writes the configured frames at their times after a start.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using DsCanDriverShell;
using Quavoria.Project;
using Quavoria.WpfTools.Tools;

namespace Quavoria.DsCanLib.Sequencer
{
  public class SequencerController
  {
    public enum eControlAction { START_SEQUENCE }

    private string m_key;
    private CanControl m_canControl;
    private Timer m_timer = new Timer(5);
    private Stopwatch m_clock = new Stopwatch();
    private List<KeyValuePair<int, CanMessage>> m_steps;
    private int m_nextStep;

    public SequencerController(string instanceName, CanControl canControl)
    {
      m_key = instanceName + ".Sequence";
      m_canControl = canControl;
      m_steps = ReadSteps(ApplicationFile.SeaDict.GetValueOrDefault(m_key, ""));
      m_nextStep = m_steps.Count;
      m_timer.Elapsed += (sender, e) => OnTick();
    }

    public void ChangeSettings()
    {
      string text = TextSettingsDialog.Edit("Sequencer Settings", "One step a line: <ms after start> <id hex> <data bytes hex>",
        ApplicationFile.SeaDict.GetValueOrDefault(m_key, ""));
      if (text == null)
        return;
      ApplicationFile.SeaDict[m_key] = text;
      lock (m_clock)
      {
        m_steps = ReadSteps(text);
        m_nextStep = m_steps.Count;
      }
    }

    /// <summary>
    /// START_SEQUENCE starts the sequence again from its first step.
    /// </summary>
    public void OnControlAction(eControlAction action)
    {
      lock (m_clock)
      {
        m_nextStep = 0;
        m_clock.Restart();
      }
    }

    public void StartTimer() { m_timer.Start(); }
    public void StopTimer() { m_timer.Stop(); }
    public void Shutdown() { m_timer.Stop(); }

    /// <summary>
    /// Writes each step whose time has come, once and in order.
    /// </summary>
    private void OnTick()
    {
      lock (m_clock)
      {
        while (m_nextStep < m_steps.Count && m_steps[m_nextStep].Key <= m_clock.ElapsedMilliseconds)
          m_canControl.Write(m_steps[m_nextStep++].Value);
      }
    }

    private static List<KeyValuePair<int, CanMessage>> ReadSteps(string text)
    {
      List<KeyValuePair<int, CanMessage>> steps = new List<KeyValuePair<int, CanMessage>>();
      foreach (string line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
      {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
          steps.Add(new KeyValuePair<int, CanMessage>(int.Parse(words[0]), CanMessage.Parse(words, 1)));
        }
        catch (SystemException)
        {
          UiMessage.Display("Sequencer: cannot read " + line, UiMessage.eType.ERROR);
        }
      }
      return steps.OrderBy(step => step.Key).ToList();
    }
  }
}

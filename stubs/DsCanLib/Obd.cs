// Stands in for the maker's OBD tester and vehicle simulator (ISO 15765-4, 11-bit identifiers, service 01).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using DsCanDriverShell;
using Quavoria.Project;
using Quavoria.WpfTools.Monitor;
using Quavoria.WpfTools.Tools;

namespace Quavoria.DsCanLib.OBD
{
  public class OBDTester
  {
    public const uint REQUEST_ID = 0x7DF;
    public const uint ANSWER_ID = 0x7E8;

    private string m_instanceName;
    private string m_key;
    private CanControl m_canControl;
    private TsMonitor m_monitor;
    private Timer m_timer = new Timer();
    private byte[] m_pids;
    private int m_nextPid;

    public OBDTester(string instanceName, CanControl canControl, TsMonitor monitor)
    {
      m_instanceName = instanceName;
      m_key = instanceName + ".ObdPids";
      m_canControl = canControl;
      m_monitor = monitor;
      m_pids = ReadPids(ApplicationFile.SeaDict.GetValueOrDefault(m_key, "0C 0D"));
      m_timer.Elapsed += (sender, e) => SendRequest();
      canControl.AddCanReadMonitor(OnAnswer);
    }

    public void SetTimer(int ms) { m_timer.Interval = ms; }
    public void StartTimer() { m_timer.Start(); }
    public void StopTimer() { m_timer.Stop(); }
    public bool IsTimerEnabled() { return m_timer.Enabled; }
    public void Shutdown() { m_timer.Stop(); }

    public void ChangeSettings()
    {
      string text = TextSettingsDialog.Edit(m_instanceName + " OBD Settings", "The service 01 PIDs (hex) asked for in turn",
        string.Join(" ", m_pids.Select(pid => pid.ToString("X2"))));
      if (text == null)
        return;
      m_pids = ReadPids(text);
      ApplicationFile.SeaDict[m_key] = text;
    }

    private static byte[] ReadPids(string text)
    {
      List<byte> pids = new List<byte>();
      foreach (string word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
      {
        byte pid;
        if (byte.TryParse(word, NumberStyles.HexNumber, null, out pid))
          pids.Add(pid);
        else
          UiMessage.Display("OBD: no PID " + word, UiMessage.eType.ERROR);
      }
      return pids.ToArray();
    }

    private void SendRequest()
    {
      byte[] pids = m_pids;
      if (pids.Length == 0)
        return;
      m_nextPid %= pids.Length;
      m_canControl.Write(new CanMessage(REQUEST_ID, new byte[] { 2, 1, pids[m_nextPid++], 0, 0, 0, 0, 0 }));
    }

    private bool OnAnswer(CanMessage cm)
    {
      byte[] d = cm.Data;
      if (cm.Id != ANSWER_ID || d.Length < 5 || d[1] != 0x41)
        return false;
      if (d[2] == 0x0C)
        m_monitor.PrintLine(string.Format("{0} OBD engine speed {1} rpm", m_instanceName, (256 * d[3] + d[4]) / 4.0));
      else if (d[2] == 0x0D)
        m_monitor.PrintLine(string.Format("{0} OBD vehicle speed {1} km/h", m_instanceName, d[3]));
      else
        m_monitor.PrintLine(m_instanceName + " OBD " + cm);
      return false;
    }
  }

  public class OBDVehicleSimulator
  {
    private CanControl m_canControl;
    private Timer m_rampTimer = new Timer(100);
    private int m_throttle; // percent: 0 is idle, 100 is top
    private int m_step = 1;

    public OBDVehicleSimulator(string instanceName, CanControl canControl)
    {
      m_canControl = canControl;
      m_rampTimer.Elapsed += (sender, e) => Ramp();
      canControl.AddCanReadMonitor(OnRequest);
    }

    public bool Active { get; set; }

    public bool RampActive
    {
      get { return m_rampTimer.Enabled; }
      set { m_rampTimer.Enabled = value; }
    }

    /// <summary>
    /// Sends one answer for each PID, unasked.
    /// </summary>
    public void OneShot()
    {
      m_canControl.Write(Answer(0x0C));
      m_canControl.Write(Answer(0x0D));
    }

    private bool OnRequest(CanMessage cm)
    {
      byte[] d = cm.Data;
      if ((Active || RampActive) && cm.Id == OBDTester.REQUEST_ID && d.Length > 2 && d[1] == 1 && (d[2] == 0x0C || d[2] == 0x0D))
        m_canControl.Write(Answer(d[2]));
      return false;
    }

    private void Ramp()
    {
      if (m_throttle + m_step < 0 || m_throttle + m_step > 100)
        m_step = -m_step;
      m_throttle += m_step;
    }

    private CanMessage Answer(byte pid)
    {
      int rpm = 800 + 52 * m_throttle;
      if (pid == 0x0C)
        return new CanMessage(OBDTester.ANSWER_ID, new byte[] { 4, 0x41, 0x0C, (byte)(rpm * 4 >> 8), (byte)(rpm * 4), 0, 0, 0 });
      return new CanMessage(OBDTester.ANSWER_ID, new byte[] { 3, 0x41, 0x0D, (byte)(2 * m_throttle), 0, 0, 0, 0 });
    }
  }
}

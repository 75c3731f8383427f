// Stands in for the maker's CAN utilities: the program's signals and the frame monitor.
using DsCanDriverShell;
using Quavoria.WpfTools.Monitor;

namespace Quavoria.DsCanLib.Utils
{
  public class AppSignal
  {
    public AppSignal(int id, string name, string unit)
    {
      Id = id;
      Name = name;
      Unit = unit;
    }

    public int Id { get; private set; }
    public string Name { get; private set; }
    public string Unit { get; private set; }
  }

  public class CanMonitor
  {
    private TsMonitor m_monitor;
    private string m_instanceName;

    public CanMonitor(TsMonitor monitor, string instanceName)
    {
      m_monitor = monitor;
      m_instanceName = instanceName;
    }

    public bool Active { get; set; }

    public bool Monitor(CanMessage cm)
    {
      if (Active)
        m_monitor.PrintLine(string.Format("{0} {1,10} {2}", m_instanceName, cm.Time, cm));
      return false;
    }
  }
}

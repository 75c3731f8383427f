using System.Windows;
using Quavoria.Project;

namespace DbcToXml
{
  public partial class App : Application
  {
    private static string[] m_cmdLineArgs;
    public static CommandLine CmdLine = new CommandLine();
    public static string[] CmdLineArgs { get { return m_cmdLineArgs; } }

    private void ApplicationStartup(object sender, StartupEventArgs e)
    { // store command line argument for later use in MainWindow
      m_cmdLineArgs = e.Args;
      // Parsed here at startup, before MainWindow is created, so DebugMode is already set when the
      // window reads it.
      CmdLine.SetCommandLine(CmdLineArgs);
    }
  }
} // namespace DbcToXml

/*
 * Parses the program's command-line arguments into settings; so far the only setting is a
 * debug-mode flag. The constructor registers the accepted switches with an ApplicationCommandLine
 * processor. SetCommandLine hands the arguments to that processor, then walks its registered
 * arguments and turns each selected one into state or an exception. ParseCommandLine catches every
 * exception, so callers never see one and only read DebugMode afterwards.
 */
using System;
using Quavoria.Project.CmdLineArgs;
using Quavoria.Project;

namespace DbcToXml
{
  public class CommandLine
  {
    /// <summary>
    /// Created in InitializeProcessor, which both constructors run before any parsing, so
    /// SetCommandLine always finds a processor with the switches already registered.
    /// </summary>
    private ApplicationCommandLine m_cmdProcessor;

    private bool m_debugMode = false;
    public bool DebugMode { get { return m_debugMode; } }

    public CommandLine()
    {
      InitializeProcessor();
    }

    public void SetCommandLine(string[] cmdArgs)
    {
      ParseCommandLine(cmdArgs);
    }

    public CommandLine(string[] cmdArgs)
    {
      InitializeProcessor();
      SetCommandLine(cmdArgs);
    }

    protected void InitializeProcessor()
    {
      m_cmdProcessor = new ApplicationCommandLine();
      InitializeCmdLineArguments();

    }

    protected void InitializeCmdLineArguments()
    {
      m_cmdProcessor.AddArg(new CommandLineArgument("?", "prints help"));
      SwitchableCommandLineArgument cmdArg = new SwitchableCommandLineArgument("d", "debug mode");
      m_cmdProcessor.AddArg(cmdArg);
    }

    private void ParseCommandLine(string[] cmdArgs)
    {
      try
      {
        m_cmdProcessor.ParseCmdLineToArgs(cmdArgs);
        ArgsToProgramData();
      }
      catch (HelpException)
      {
        PrintHelp();
      }
      catch (CommandlineException h)
      {
        Console.WriteLine(h.Message);
        Console.WriteLine("try Navigator /? for help");
      }
      catch (Exception ex)
      {
        Console.WriteLine("this wasnt meant to happen");
        Console.WriteLine(ex.Message);
        Console.WriteLine(ex.StackTrace);

      }
    }

    private void ArgsToProgramData()
    {
      foreach (CommandLineArgument clArg in m_cmdProcessor)
      {
        if (clArg.Selected)
        {
          // Only the first character of each selected argument is dispatched on, so the case
          // labels must match the names registered in InitializeCmdLineArguments.
          char c = clArg.Argument[0];
          switch (c)
          {
            case 'd':
              m_debugMode = true;
              break;

            case '?':
              // Throwing ends the loop, and ParseCommandLine prints the help. A 'd' visited
              // earlier in the loop has already set debug mode.
              throw new HelpException();

            default:
              throw new Exception(string.Format("found an weird arugment {0}", c));
          }
        } // if
      } // for
    } // ArgsToProgramData


    private void PrintHelp()
    {
      foreach (CommandLineArgument clArg in m_cmdProcessor)
      {
        UiMessage.Display(string.Format("-{0}   {1}", clArg.Argument, clArg.ToString()), UiMessage.eType.INFO);
        Console.WriteLine();
      } // for
    } // PrintHelp

    private class HelpException : Exception
    {
      public HelpException() : base() { }
    }

  } // CommandLine 
} // namespace DbcToXml

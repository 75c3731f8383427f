// Stands in for the maker's command line parser.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quavoria.Project.CmdLineArgs
{
  public class CommandlineException : Exception
  {
    public CommandlineException(string message) : base(message) { }
  }

  public class CommandLineArgument
  {
    private string m_help;

    public CommandLineArgument(string argument, string help)
    {
      Argument = argument;
      m_help = help;
    }

    public string Argument { get; private set; }
    public bool Selected { get; set; }

    public override string ToString()
    {
      return m_help;
    }
  }

  /// <summary>
  /// An on/off switch: selected when it is given.
  /// </summary>
  public class SwitchableCommandLineArgument : CommandLineArgument
  {
    public SwitchableCommandLineArgument(string argument, string help) : base(argument, help) { }
  }

  public class ApplicationCommandLine : IEnumerable<CommandLineArgument>
  {
    private List<CommandLineArgument> m_args = new List<CommandLineArgument>();

    public void AddArg(CommandLineArgument arg)
    {
      m_args.Add(arg);
    }

    /// <summary>
    /// Selects each given argument, written -x or /x; an unregistered one throws.
    /// </summary>
    public void ParseCmdLineToArgs(string[] args)
    {
      foreach (string text in args)
      {
        CommandLineArgument arg = m_args.Find(a => (text.StartsWith("-") || text.StartsWith("/")) && a.Argument == text.Substring(1));
        if (arg == null)
          throw new CommandlineException("unknown argument " + text);
        arg.Selected = true;
      }
    }

    public IEnumerator<CommandLineArgument> GetEnumerator()
    {
      return m_args.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}

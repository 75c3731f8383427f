/*
 * Hooks startup so that, when no debugger is attached, any exception reaching the app domain
 * unhandled is shown as text in a message box before normal WPF startup continues.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace CanSnoop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      if (!Debugger.IsAttached)
      {
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      }
      base.OnStartup(e);
    }

    private void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
    {
      MessageBox.Show(e.ExceptionObject.ToString());
    }
  }
}

// Stands in for the maker's monitor view: a text box with a Pause toggle.
using System.Windows;
using System.Windows.Controls;

namespace Quavoria.WpfTools.Monitor
{
  public delegate void OnPauseCommand(bool paused);

  public partial class MonitorView : UserControl
  {
    public MonitorView()
    {
      InitializeComponent();
    }

    public TsMonitor ViewMonitor { get; private set; }
    public OnPauseCommand OnPauseCommandCb { get; set; }

    public void AttachTsMonitor()
    {
      ViewMonitor = new TsMonitor(Dispatcher, MonitorTextBox);
    }

    private void PauseButton_Click(object sender, RoutedEventArgs e)
    {
      if (OnPauseCommandCb != null)
        OnPauseCommandCb(PauseButton.IsChecked == true);
    }
  }
}

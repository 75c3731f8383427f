// Stands in for the maker's settings dialog: edits a settings text.
using System.Windows;
using System.Windows.Controls;

namespace Quavoria.WpfTools.Tools
{
  public static class TextSettingsDialog
  {
    /// <summary>
    /// Gives back the edited text, or null when cancelled.
    /// </summary>
    public static string Edit(string title, string help, string text)
    {
      TextBox textBox = new TextBox { Text = text, AcceptsReturn = true, Height = 200, Margin = new Thickness(4) };
      Button ok = new Button { Content = "OK", IsDefault = true, Width = 70, Margin = new Thickness(4) };
      Window window = new Window
      {
        Title = title,
        Width = 450,
        SizeToContent = SizeToContent.Height,
        Owner = Application.Current.MainWindow,
        Content = new StackPanel
        {
          Children =
          {
            new TextBox { Text = help, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 200, Margin = new Thickness(4) },
            textBox,
            new StackPanel
            {
              Orientation = Orientation.Horizontal,
              HorizontalAlignment = HorizontalAlignment.Right,
              Children = { ok, new Button { Content = "Cancel", IsCancel = true, Width = 70, Margin = new Thickness(4) } }
            }
          }
        }
      };
      ok.Click += (sender, e) => window.DialogResult = true;
      return window.ShowDialog() == true ? textBox.Text : null;
    }
  }
}

/*
 * Main window of a tool that converts a DBC file into XML. The constructor attaches UiMessage
 * output to a TsMonitor log on LogTextBox, loads the persisted source-file name and stores
 * persisted data on application exit. Browsing updates the shown file name and serializes it.
 * Convert runs ConvertFromDbc and keeps the resulting XElement. Store writes that XElement under
 * the source name with its extension replaced by .xml, then reads the file back, and does nothing
 * until a conversion has produced a result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Quavoria.WpfTools.Monitor;
using Quavoria.CanDbcLib;
using Quavoria.IO;
using Quavoria.Project;
using System.Xml.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace DbcToXml
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    ReadDbcFile m_convertFile;
    XElement m_convertedXml;
    // various variables
    TsMonitor m_tsMonitor;

    public MainWindow()
    {
      InitializeComponent();

      // Attaches OnUiMessageText as the UiMessage monitor, so messages are printed to the log box
      // through m_tsMonitor.
      UiMessage.AttachMessageMonitor(new UiMessage.OnUiMessageDelegate(OnUiMessageText));
      // register the project file under the Generic window name
      Quavoria.Project.ApplicationFile.InsertXmlProjectFileIntoDict("Generic", ApplicationFile.SeaDict);

      m_tsMonitor = new TsMonitor(Dispatcher, LogTextBox);
      m_tsMonitor.QueueLength = TsMonitor.eQueueLength.LONG;

      m_convertFile = new ReadDbcFile("DbcFileToConvert");
      m_convertFile.FileName.Filter = "Dbc file (*.dbc)|*.dbc";
      ConvertFnTb.Text = m_convertFile.FileName.Name;

      ShowTokens.IsChecked = false;
      ShowTokens.Visibility = App.CmdLine.DebugMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; // only visible in debug mode
      ShowTree.IsChecked = false;

      Application.Current.Exit += new ExitEventHandler(OnApplicationExit);
    }

    public void OnApplicationExit(object sender, EventArgs e)
    {
      PersistData.StoreToMedium();
    }

    private void OnFileConvertChange(object sender, RoutedEventArgs e)
    {
      if(m_convertFile.FileName.Browse()){
        ConvertFnTb.Text = m_convertFile.FileName.Name;
        m_convertFile.FileName.Serialize(); 
      }
    }

    private void ConvertBtn_Click(object sender, RoutedEventArgs e)
    {
      ConvertFromDbc converter = new ConvertFromDbc(m_tsMonitor);
      // IsChecked is a nullable bool. The casts rely on both boxes holding a value, which the
      // constructor ensures by setting them to false.
      m_convertedXml = converter.Convert(m_convertFile, (bool)this.ShowTokens.IsChecked, (bool)this.ShowTree.IsChecked, new ConvertFromDbc.ShowTree(m_treeViewUc.ShowTree));
    }

    private void ClearDisplayBtn_Click(object sender, RoutedEventArgs e)
    {
      m_tsMonitor.Clear();
    }

    private void StoreBtn_Click(object sender, RoutedEventArgs e)
    {
      if (m_convertedXml == null)
        return;

      XmlFileWriter writer = new XmlFileWriter("DbConvertedFile");
      string fileName = m_convertFile.FileName.Name;
      // The extension is stripped only when the dot comes after at least one character: "bus.dbc"
      // becomes "bus.xml", while ".dbc" becomes ".dbc.xml".
      int index = fileName.LastIndexOf(".");
      if (index >= 1)
        fileName = fileName.Remove(index);
      fileName += ".xml";
      writer.FileName.Name = fileName;
      writer.Write(m_convertedXml);

      XmlFileReader reader = new XmlFileReader("xmltestReader");
      reader.FileName.Name = fileName;
      reader.Read();
    }

    private void OnUiMessageText(string text, int style)
    {
      m_tsMonitor.PrintLine(UiMessage.MessageType(style) + " " + text);
    }
  }
}

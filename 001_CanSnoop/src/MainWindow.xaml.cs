/*
 * Builds the main window: outside the designer it loads a generic project file, sets the user and
 * project, and wires a channel container that routes decoded CAN signal values back through a
 * callback. Signal ids 0 and 1 feed two gauge view models whose Score changes raise
 * PropertyChanged for data binding. The gauge models are only created on Loaded, so values decoded
 * before then are dropped. On application exit the container and status view are shut down before
 * persisted data is stored.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Quavoria.Project;
using Quavoria.WpfTools.Tools;
using Quavoria.WpfTools.Monitor;

using CanSnoop.CanChannel;
using CanSnoop.SnoopStatus;
using DsCanAnalysis;
using DsCanLib;
using System.Windows.Interop;

namespace CanSnoop
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    public MainWindow()
    {
      // Skipped in the designer so design views do not load the project file or change project
      // settings.
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        ApplicationFile.InsertXmlProjectFileIntoDict("Generic", ApplicationFile.SeaDict);
        ApplicationSeaBase.TheBaseApplicationSea.User = "Jordan";
        ApplicationSeaBase.TheBaseApplicationSea.Project = "VW_CAN";
      }
      InitializeComponent();

      // In the designer nothing below runs: no exit hook, monitor or channel container is created.
      if (DesignerProperties.GetIsInDesignMode(this)) return;

      Application current = Application.Current;      
      current.Exit += new ExitEventHandler(this.OnApplicationExit);

      // circular gauge demo
      m_value1 = -1;
      m_value2 = -1;

      this.SnoopStatus.InitView();
      this.Loaded += new RoutedEventHandler(Window_Loaded);

      X_MonitorView.AttachTsMonitor();

      m_canChannelContainer = new ChannelContainer(this.ChannelProcessingPanel, X_MonitorView.ViewMonitor, this.DigInstrumentPanel, OnCanMessageDecodedCb);
      // Appends the container's handler to the monitor's pause callback, keeping any handler
      // already assigned.
      X_MonitorView.OnPauseCommandCb = X_MonitorView.OnPauseCommandCb + m_canChannelContainer.OnPauseMonitorCommand; 

      this.SnoopStatus.InitMonitor(this.m_canChannelContainer);
    }

    private ChannelContainer m_canChannelContainer;
    
    
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      game1 = new Game(0);
      myGauge1.DataContext = game1;
      game2 = new Game(0);
      myGauge2.DataContext = game2;			
    }
  
    // event handling
    public void OnApplicationExit(object sender, EventArgs e)
    {
      m_canChannelContainer.ShutDown();
      this.SnoopStatus.ShutDown();
      PersistData.StoreToMedium();
    }

    private Game game1;
    private Game game2;
    private float m_value1;
    private float m_value2;

    private void OnCanMessageDecodedCb(int dataId, int appSignalId, float value, int time)
    {
      // Ids other than 0 and 1 are ignored; the m_value fields keep the last value and hold -1
      // until a first value arrives.
      if (appSignalId == 0)
      {
        if (this.game1 == null) return;
        game1.Score = value;
        m_value1 = value;
      }
      else
        if (appSignalId == 1)
        {
          if (this.game2 == null) return;
          game2.Score = value;
          m_value2 = value;
        }
    }
    
    #region Gauge

    private void StdoutView_Loaded(object sender, RoutedEventArgs e)
    {

    }

    public class Game : INotifyPropertyChanged
    {
      private PropertyChangedEventArgs m_pea;
      private double score;
      public double Score
      {
        get { return score; }
        set
        {
          score = value;
          if (this.PropertyChanged != null)
          {
            this.PropertyChanged(this, this.m_pea);
          }
        }
      }
      /// <summary>
      /// Score is set before m_pea exists, but no handler can be subscribed inside the constructor,
      /// so PropertyChanged is never raised with null args.
      /// </summary>
      public Game(double scr)
      {
        this.Score = scr;
        this.m_pea = new PropertyChangedEventArgs("Score");
      }
      #region INotifyPropertyChanged Members

      public event PropertyChangedEventHandler PropertyChanged;

      #endregion
    }
    #endregion
  }
}

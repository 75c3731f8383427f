// Stands in for the maker's digital readouts: one line a decoded signal, kept current through binding.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Quavoria.DsCanLib.DigitalReadout
{
  public class ReadOutData : INotifyPropertyChanged
  {
    private float m_readoutValue;

    public ReadOutData(string name, double minimum, double maximum, string unit)
    {
      Name = name;
      Unit = unit;
    }

    public string Name { get; private set; }
    public string Unit { get; private set; }
    public int TimeMs { get; set; }

    public float ReadoutValue
    {
      get { return m_readoutValue; }
      set
      {
        m_readoutValue = value;
        if (PropertyChanged != null)
          PropertyChanged(this, new PropertyChangedEventArgs("ReadoutValue"));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }

  public class ReadOutDataList : Dictionary<int, ReadOutData>
  {
    /// <summary>
    /// Null for an id never added.
    /// </summary>
    public new ReadOutData this[int dataId]
    {
      get
      {
        ReadOutData data;
        TryGetValue(dataId, out data);
        return data;
      }
    }
  }

  public class DigRdOutModel
  {
    public DigRdOutModel()
    {
      ReadoutDataList = new ReadOutDataList();
    }

    public ReadOutDataList ReadoutDataList { get; private set; }

    public void Clear()
    {
      ReadoutDataList.Clear();
    }

    public void Add(int dataId, ReadOutData data)
    {
      ReadoutDataList.Add(dataId, data);
    }
  }

  public class DigRdOutController
  {
    private StackPanel m_readouts = new StackPanel();

    /// <summary>
    /// The readouts take their own part of the panel, which the channels share.
    /// </summary>
    public DigRdOutController(string instanceName, StackPanel panel)
    {
      Model = new DigRdOutModel();
      panel.Children.Add(new GroupBox { Header = instanceName, Content = m_readouts });
    }

    public DigRdOutModel Model { get; private set; }

    public void Setup()
    {
      m_readouts.Children.Clear();
      foreach (ReadOutData data in Model.ReadoutDataList.Values)
      {
        TextBlock value = new TextBlock { MinWidth = 80, TextAlignment = TextAlignment.Right };
        value.SetBinding(TextBlock.TextProperty, new Binding("ReadoutValue") { Source = data, StringFormat = "0.000" });
        m_readouts.Children.Add(new StackPanel
        {
          Orientation = Orientation.Horizontal,
          Children = { new TextBlock { Text = data.Name, MinWidth = 120 }, value, new TextBlock { Text = " " + data.Unit } }
        });
      }
    }
  }
}

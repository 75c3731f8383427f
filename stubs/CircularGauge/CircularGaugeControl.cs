// Stands in for the circular gauge control that no registry serves: a needle on a dial, with the value as text.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace CircularGauge
{
  public class CircularGaugeControl : FrameworkElement
  {
    public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double),
      typeof(CircularGaugeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public CircularGaugeControl()
    {
      MinWidth = 120;
      MinHeight = 120;
    }

    public double CurrentValue
    {
      get { return (double)GetValue(CurrentValueProperty); }
      set { SetValue(CurrentValueProperty, value); }
    }

    /// <summary>
    /// The dial's full scale is the next power of ten above the value, swept over 270 degrees.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
      Point center = new Point(ActualWidth / 2, ActualHeight / 2);
      double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 2;
      double scale = Math.Pow(10, Math.Ceiling(Math.Log10(Math.Max(Math.Abs(CurrentValue), 1))));
      double angle = (CurrentValue / scale * 270 - 135) * Math.PI / 180;
      dc.DrawEllipse(Brushes.WhiteSmoke, new Pen(Brushes.Black, 2), center, radius, radius);
      dc.DrawLine(new Pen(Brushes.Red, 3), center, new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle)));
      FormattedText text = new FormattedText(CurrentValue.ToString("0.#"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface("Segoe UI"), 14, Brushes.Black, 1.0);
      dc.DrawText(text, new Point(center.X - text.Width / 2, center.Y + radius / 2));
    }
  }
}

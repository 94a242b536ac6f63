// Stands in for NinjaTrader 8's NinjaTrader.Gui, NinjaTrader.Gui.Tools and NinjaTrader.Gui.Chart, which only
// NinjaTrader itself has: just the members that TradeSetupTool calls. The chart window, its chart control
// and the Chart Trader account selector are WPF elements there as here; WPF and Direct2D run only on Windows.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NinjaTrader.Cbi;

namespace NinjaTrader.Gui
{
    public enum DashStyleHelper { Solid, Dash, Dot }

    public class Stroke
    {
        public Stroke(System.Windows.Media.Brush brush, DashStyleHelper dashStyleHelper, float width)
        {
            Brush = brush;
            DashStyleHelper = dashStyleHelper;
            Width = width;
        }

        public System.Windows.Media.Brush Brush { get; set; }
        public DashStyleHelper DashStyleHelper { get; set; }
        public float Width { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        // The host's property grid reads the arguments from the metadata.
        public CategoryOrderAttribute(string category, int order)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyEditorAttribute : Attribute
    {
        public PropertyEditorAttribute(string editorKey)
        {
        }
    }

    public static class DxExtensions
    {
        // Takes solid colour brushes, the kind the tool's strokes and label text use.
        public static SharpDX.Direct2D1.Brush ToDxBrush(this System.Windows.Media.Brush brush, SharpDX.Direct2D1.RenderTarget renderTarget)
        {
            var color = ((System.Windows.Media.SolidColorBrush)brush).Color;
            return new SharpDX.Direct2D1.SolidColorBrush(renderTarget, new SharpDX.Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f * (float)brush.Opacity));
        }
    }
}

namespace NinjaTrader.Gui.Tools
{
    public class SimpleFont
    {
        public SimpleFont(string family, double size)
        {
            Family = family;
            Size = size;
        }

        public string Family { get; set; }
        public double Size { get; set; }

        public SharpDX.DirectWrite.TextFormat ToDirectWriteTextFormat()
        {
            return new SharpDX.DirectWrite.TextFormat(Core.Globals.DirectWriteFactory, Family, (float)Size);
        }
    }

    public static class Icons
    {
        public static object DrawRiskReward { get { return "R:R"; } }
    }

    public class AccountSelector : ComboBox
    {
        public Account SelectedAccount { get { return SelectedItem as Account; } }
    }
}

namespace NinjaTrader.Gui.Chart
{
    public class ChartBars
    {
    }

    public class ChartPanel
    {
        public int H { get; set; }
    }

    /// <summary>
    /// The price axis of one panel: MaxValue at the top (y 0), MinValue at the bottom (y Height).
    /// </summary>
    public class ChartScale
    {
        public int PanelIndex { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double Height { get; set; }

        public double GetValueByY(float y)
        {
            return MaxValue - y / Height * (MaxValue - MinValue);
        }

        public double GetYByValue(double value)
        {
            return (MaxValue - value) / (MaxValue - MinValue) * Height;
        }
    }

    /// <summary>
    /// The time axis: slot 0 at x 0 holds FirstTime, each further slot lies BarDistance pixels and one
    /// BarPeriod later.
    /// </summary>
    public class ChartControl : UserControl
    {
        public List<ChartPanel> ChartPanels { get; } = new List<ChartPanel>();
        public DateTime FirstTime { get; set; }
        public TimeSpan BarPeriod { get; set; } = TimeSpan.FromMinutes(1);
        public double BarDistance { get; set; } = 10;

        public double GetXBySlotIndex(double slotIndex)
        {
            return slotIndex * BarDistance;
        }

        public double GetSlotIndexByX(double x)
        {
            return x / BarDistance;
        }

        public double GetXByTime(DateTime time)
        {
            return GetXBySlotIndex((double)(time - FirstTime).Ticks / BarPeriod.Ticks);
        }

        public DateTime GetTimeBySlotIndex(double slotIndex)
        {
            return FirstTime + TimeSpan.FromTicks((long)(slotIndex * BarPeriod.Ticks));
        }
    }

    public class Chart : Window
    {
        public object FindFirst(string name)
        {
            return LogicalTreeHelper.FindLogicalNode(this, name);
        }
    }
}

// Stands in for NinjaTrader 8's NinjaScript base classes (DrawingTool, ChartAnchor), its Core and Code helpers
// and its vendor licence check, which only NinjaTrader itself has: just the members that TradeSetupTool calls.
// NinjaTrader creates the tool, sets State and AttachedTo and calls its overrides; this stand-in does not.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.Core
{
    public static class Globals
    {
        private static SharpDX.DirectWrite.Factory directWriteFactory;

        public static DateTime Now { get { return DateTime.Now; } }

        // DirectWrite is a Windows library, so the factory is made on first use only.
        public static SharpDX.DirectWrite.Factory DirectWriteFactory
        {
            get { return directWriteFactory ?? (directWriteFactory = new SharpDX.DirectWrite.Factory()); }
        }

        public static string FormatCurrency(double value)
        {
            return value.ToString("C", CultureInfo.GetCultureInfo("en-US"));
        }
    }
}

namespace NinjaTrader.Code
{
    public static class Output
    {
        // NinjaTrader's Output window; here, standard output.
        public static void Process(string text, NinjaScript.PrintTo printTo)
        {
            Console.WriteLine(text);
        }
    }
}

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, Terminated }
    public enum PrintTo { OutputTab1 }

    public static class NinjaScript
    {
        // NinjaTrader's log; here, standard error.
        public static void Log(string message, LogLevel logLevel)
        {
            Console.Error.WriteLine("{0}: {1}", logLevel, message);
        }
    }

    /// <summary>
    /// The vendor licence server. This stand-in has no licences, so it refuses every product.
    /// </summary>
    internal static class VendorLicenseServer
    {
        public static bool IsLicensed(string vendor, string product)
        {
            return false;
        }
    }

    /// <summary>
    /// A point of a drawing tool in chart values: price, time and bar slot. Pixels come from the chart's axes.
    /// </summary>
    public class ChartAnchor
    {
        private ChartAnchor moveStart;
        private Point moveFrom;

        public string DisplayName { get; set; }
        public bool IsEditing { get; set; }
        public double Price { get; set; }
        public DateTime Time { get; set; }
        public double SlotIndex { get; set; }

        public void CopyDataValues(ChartAnchor toAnchor)
        {
            toAnchor.Price = Price;
            toAnchor.Time = Time;
            toAnchor.SlotIndex = SlotIndex;
        }

        public Point GetPoint(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, bool useSlotIndex = false)
        {
            var x = useSlotIndex ? chartControl.GetXBySlotIndex(SlotIndex) : chartControl.GetXByTime(Time);
            return new Point(x, chartScale.GetYByValue(Price));
        }

        public void UpdateFromPoint(Point point, ChartControl chartControl, ChartScale chartScale)
        {
            Price = chartScale.GetValueByY((float)point.Y);
            SlotIndex = chartControl.GetSlotIndexByX(point.X);
            Time = chartControl.GetTimeBySlotIndex(SlotIndex);
        }

        /// <summary>
        /// Moves the anchor by the pointer's travel since the mouse went down at startAnchor.
        /// </summary>
        public void MoveAnchor(ChartAnchor startAnchor, ChartAnchor currentAnchor, ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, DrawingTool drawingTool)
        {
            if (moveStart != startAnchor)
            {
                moveStart = startAnchor;
                moveFrom = GetPoint(chartControl, chartPanel, chartScale);
            }
            var travel = currentAnchor.GetPoint(chartControl, chartPanel, chartScale) - startAnchor.GetPoint(chartControl, chartPanel, chartScale);
            UpdateFromPoint(moveFrom + travel, chartControl, chartScale);
        }
    }
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
    public enum DrawingState { Building, Normal, Editing, Moving }

    /// <summary>
    /// What the tool is drawn on: the chart's bars and their instrument.
    /// </summary>
    public class AttachedTo
    {
        public Instrument Instrument { get; set; }
        public object ChartObject { get; set; }
    }

    public abstract class DrawingTool
    {
        public string Name { get; set; }
        public State State { get; set; }
        public DrawingState DrawingState { get; set; }
        public bool IsLocked { get; set; }
        public bool IsSelected { get; set; }
        public bool IsVisible { get; set; } = true;
        public string Tag { get; set; }
        public AttachedTo AttachedTo { get; set; }
        public ChartAnchor InitialMouseDownAnchor { get; set; }
        public SharpDX.Direct2D1.RenderTarget RenderTarget { get; set; }

        public abstract IEnumerable<ChartAnchor> Anchors { get; }
        public abstract object Icon { get; }

        protected virtual void OnStateChange() { }
        public abstract bool IsVisibleOnChart(ChartControl chartControl, ChartScale chartScale, DateTime firstTimeOnChart, DateTime lastTimeOnChart);
        public abstract Cursor GetCursor(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, Point point);
        public abstract Point[] GetSelectionPoints(ChartControl chartControl, ChartScale chartScale);
        public abstract void OnMouseDown(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, ChartAnchor dataPoint);
        public abstract void OnMouseMove(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, ChartAnchor dataPoint);
        public abstract void OnMouseUp(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, ChartAnchor dataPoint);
        public virtual void OnRender(ChartControl chartControl, ChartScale chartScale) { }

        /// <summary>
        /// Refuses to create a script whose vendor has not licensed it to this machine.
        /// </summary>
        protected void VendorLicense(string vendor, string product, string vendorUrl, string vendorEmail)
        {
            if (!VendorLicenseServer.IsLicensed(vendor, product))
                throw new UnauthorizedAccessException(string.Format("{0} by {1} is not licensed on this machine; see {2} or write to {3}.", product, vendor, vendorUrl, vendorEmail));
        }

        /// <summary>
        /// The anchor nearest to point within cursorSensitivity pixels, or null.
        /// </summary>
        public ChartAnchor GetClosestAnchor(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, double cursorSensitivity, Point point)
        {
            return Anchors
                .Select(a => new { Anchor = a, Distance = (a.GetPoint(chartControl, chartPanel, chartScale) - point).Length })
                .Where(a => a.Distance <= cursorSensitivity)
                .OrderBy(a => a.Distance)
                .Select(a => a.Anchor)
                .FirstOrDefault();
        }

        public ChartBars GetAttachedToChartBars()
        {
            return AttachedTo != null ? AttachedTo.ChartObject as ChartBars : null;
        }

        public static class MathHelper
        {
            /// <summary>
            /// Whether point lies within sensitivity pixels of the segment from start along vector.
            /// </summary>
            public static bool IsPointAlongVector(Point point, Point start, Vector vector, double sensitivity)
            {
                var along = vector.LengthSquared > 0 ? Math.Max(0, Math.Min(1, (point - start) * vector / vector.LengthSquared)) : 0;
                return (point - (start + along * vector)).Length <= sensitivity;
            }
        }
    }
}

// Namespaces that the tool's files import without taking anything from them; a namespace of a referenced
// assembly exists only through a type in it.
namespace NinjaTrader.Core.FloatingPoint { internal static class NamespaceMarker { } }
namespace NinjaTrader.Gui.DrawingTools { internal static class NamespaceMarker { } }
namespace NinjaTrader.Gui.NinjaScript { internal static class NamespaceMarker { } }
namespace NinjaTrader.NinjaScript.Indicators { internal static class NamespaceMarker { } }

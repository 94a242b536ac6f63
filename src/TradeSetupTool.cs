/*
 * Draws a trade setup on a chart from four anchors: an entry price, a stop-loss price, a
 * profit-target price and a handle that sets the box's horizontal extent. Prices read from the
 * anchors are rounded to the instrument's tick size. From those prices the tool derives the trade
 * direction, the stop and target distances, and a position size that is either a fixed count or
 * sized so that hitting the stop loses a set dollar amount. The anchors' screen points drive hit
 * testing: GetCursor checks the state, then the nearest anchor, then the entry-to-width line, then
 * the edges of the stop-to-target box.
 */
namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using NinjaTrader.Cbi;
    using NinjaTrader.Gui;
    using NinjaTrader.Gui.Chart;
    using NinjaTrader.Gui.Tools;

    [CategoryOrder("General", 10)]
    [CategoryOrder("Visible Info", 20)]
    [CategoryOrder("Trade Settings", 30)]
    [CategoryOrder("Visual", 40)]
    public partial class TradeSetupTool : DrawingTool
    {
        #region Anchors

        /// <summary>
        /// Direction signs returned by _dir: a stop below entry gives LONG, a stop above gives
        /// SHORT, and equal prices give FLAT.
        /// </summary>
        private const int LONG = 1;
        private const int SHORT = -1;
        private const int FLAT = 0;
        private const double _zoneWidth = 150;
        private const double _rr = 2;

        /// <summary>
        /// Pixel tolerance used both for picking the closest anchor and for deciding whether the
        /// mouse is on the entry line or a box edge.
        /// </summary>
        private const int _cursorSensitivity = 15;

        /// <summary>
        /// Anchor being dragged; GetCursor compares it with EntryAnchor and WidthAnchor to pick the
        /// resize cursor while editing.
        /// </summary>
        private ChartAnchor _editingAnchor;

        #endregion

        #region UI Properties

        [Display(Order = 1)]
        public ChartAnchor EntryAnchor { get; set; }

        [Display(Order = 2)]
        public ChartAnchor StopLossAnchor { get; set; }

        [Display(Order = 3)]
        public ChartAnchor ProfitTargetAnchor { get; set; }

        [Display(Order = 4)]
        public ChartAnchor WidthAnchor { get; set; }

        public override IEnumerable<ChartAnchor> Anchors
        {
            // Order is entry, stop, target, width, matching GetSelectionPoints. A new array is
            // built on each read, and IsVisibleOnChart scans it for the earliest and latest times.
            get { return new[] { EntryAnchor, StopLossAnchor, ProfitTargetAnchor, WidthAnchor }; }
        }

        public TradeSetupTool()
        {
            VendorLicense("ixvivikstudio", "TradeSetupTool", "https://ixvivik.example/", "contact@ixvivik.example");
        }

        [Display(GroupName = "General", Order = 1001, Name = "Debug Info")]
        public bool DebugInfo { get; set; }

        [Display(GroupName = "Visible Info", Order = 11, Name = "Show Direction")]
        public bool VisibleInfoDirection { get; set; }

        [Display(GroupName = "Visible Info", Order = 12, Name = "Show Range (Points)")]
        public bool VisibleInfoRangePoints { get; set; }

        [Display(GroupName = "Visible Info", Order = 13, Name = "Show Range (Ticks)")]
        public bool VisibleInfoRangeTicks { get; set; }

        [Display(GroupName = "Visible Info", Order = 14, Name = "Show Quantity")]
        public bool VisibleInfoQuantity { get; set; }

        [Display(GroupName = "Visible Info", Order = 15, Name = "Show Amount, $")]
        public bool VisibleInfoAmount { get; set; }

        [Display(GroupName = "Visible Info", Order = 16, Name = "Show Commission (est.), $")]
        public bool VisibleInfoCommission { get; set; }

        [Display(GroupName = "Visible Info", Order = 17, Name = "Show Risk/Reward Ratio")]
        public bool VisibleInfoRR { get; set; }


        [TypeConverter(typeof(EnumDescriptionConverter))]
        [PropertyEditor("NinjaTrader.Gui.Tools.StringStandardValuesEditorKey")]
        [Display(GroupName = "Trade Settings", Order = 10, Name = "Quantity Calculation")]
        public QUANTITY_MODE QuantityCalculation { get; set; }

        [Display(GroupName = "Trade Settings", Order = 11, Name = " > Contracts")]
        [Range(1, int.MaxValue)]
        public int FixedContracts { get; set; }

        [Display(GroupName = "Trade Settings", Order = 12, Name = " > Risk per Trade, $")]
        [Range(0, double.MaxValue)]
        public double RiskPerTrade { get; set; }

        [Display(GroupName = "Visual", Order = 11, Name = "Entry Line Style")]
        public Stroke EntryLineStroke { get; set; }

        [Display(GroupName = "Visual", Order = 12, Name = "Stop Loss Line Style")]
        public Stroke StopLossLineStroke { get; set; }

        [Display(GroupName = "Visual", Order = 13, Name = "Profit Target Line Style")]
        public Stroke TargetLineStroke { get; set; }

        [Display(GroupName = "Visual", Order = 20, Name = "Fill Zones")]
        public bool FillZones { get; set; }

        [Display(GroupName = "Visual", Order = 21, Name = " > Opacity, %")]
        [Range(0, 100)]
        public float ZonesOpacity { get; set; }

        [TypeConverter(typeof(EnumDescriptionConverter))]
        [PropertyEditor("NinjaTrader.Gui.Tools.StringStandardValuesEditorKey")]
        [Display(GroupName = "Visual", Order = 30, Name = "Text Visibility")]
        public TEXT_VISIBILITY TextVisibility { get; set; }

        [Display(GroupName = "Visual", Order = 31, Name = "Text Alignment")]
        public TEXT_ALIGNMENT TextAlignment { get; set; }

        [Display(GroupName = "Visual", Order = 32, Name = "Text Font")]
        public SimpleFont TextFont { get; set; }

        public override object Icon { get { return Icons.DrawRiskReward; } }

        #endregion


        #region Trade Properties

        private ChartControl _chartControl;
        private bool _isAccountInitialized;
        private AccountSelector _chartTraderAccountSelector;

        private Account _account;
        private Position _position;
        private int _positionRealQty;

        private Order _entryOrder;
        private Order _stopLoss;
        private Order _profitTarget;

        private List<double> _executions;
        private int _filled;
        private List<string> _executionsIds;

        private Separator miSeparator;
        private MenuItem miSubmitEntry;

        private NinjaTrader.Data.MarketData _marketData;
        private double _ask;
        private double _bid;
        private double _last;

        #endregion

        #region Easy access

        private Instrument _instrument
        {
            get
            {
                // Null until the tool is attached to a chart with an instrument, so every price
                // helper below falls back to 0.
                return AttachedTo != null ? AttachedTo.Instrument : null;
            }
        }

        private double _tickSize
        {
            get
            {
                return _instrument != null ? _instrument.MasterInstrument.TickSize : 0;
            }
        }

        private double _entryLevelPrice
        {
            get
            {
                // Rounds to the tick grid, so a drag that lands between ticks still reports a
                // tradable price.
                return EntryAnchor != null && _instrument != null
                ? _instrument.MasterInstrument.RoundToTickSize(EntryAnchor.Price)
                : 0;
            }
        }

        private double _stopLossPrice
        {
            get
            {
                return StopLossAnchor != null && _instrument != null
                ? _instrument.MasterInstrument.RoundToTickSize(StopLossAnchor.Price)
                : 0;
            }
        }

        private double _stopLossSize
        {
            get
            {
                // Distance in price points, not ticks; for example, entry 100.25 and stop 99.75
                // give 0.5.
                return Math.Abs(_entryLevelPrice - _stopLossPrice);
            }
        }

        private double _profitTargetPrice
        {
            get
            {
                return ProfitTargetAnchor != null && _instrument != null
                ? _instrument.MasterInstrument.RoundToTickSize(ProfitTargetAnchor.Price)
                : 0;
            }
        }

        private double _profitTargetSize
        {
            get
            {
                return Math.Abs(_entryLevelPrice - _profitTargetPrice);
            }
        }

        private int _dir
        {
            get
            {
                // When the instrument is missing both prices are 0, so the result is FLAT.
                if (_entryLevelPrice > _stopLossPrice)
                {
                    return LONG;
                }
                else if (_entryLevelPrice < _stopLossPrice)
                {
                    return SHORT;
                }
                return FLAT;
            }
        }

        private int _positionCalculatedQty
        {
            get
            {
                // Fixed mode returns the setting directly and does not need an instrument or a
                // stop distance.
                if (QuantityCalculation == QUANTITY_MODE.FixedContracts)
                {
                    return FixedContracts;
                }

                // Size is risk divided by the dollar loss of one contract at the stop. For
                // example, 500 risk with a 2.5-point stop and a point value of 50 gives 500 / 125
                // = 4. Math.Round rounds halves to even, so 2.5 becomes 2. A zero stop distance
                // returns 0 rather than dividing by zero.
                return _instrument != null && _stopLossSize > 0
                    ? (int)Math.Round(
                        RiskPerTrade / (_stopLossSize * _instrument.MasterInstrument.PointValue)
                    )
                    : 0;
            }
        }

        private string _shortId
        {
            get
            {
                // Takes only the trailing digits of Tag, so "Setup 12" yields "12"; a null Tag is
                // matched as empty.
                var match = Regex.Match(Tag ?? "", @"\d+$");
                // Without trailing digits the whole Tag is returned, which may be null.
                return match.Success ? match.Value : Tag;
            }
        }

        #endregion

        #region Utilities

        public override bool IsVisibleOnChart(ChartControl chartControl, ChartScale chartScale, DateTime firstTimeOnChart, DateTime lastTimeOnChart)
        {
            // While the anchors are still being placed, their times are incomplete, so the tool is
            // kept visible.
            if (DrawingState == DrawingState.Building)
            {
                return true;
            }
            // Visible when the anchors' time span overlaps the shown range: an anchor inside it, or
            // a box that spans across the whole range.
            return Anchors.Min(a => a.Time) <= lastTimeOnChart && Anchors.Max(a => a.Time) >= firstTimeOnChart;
        }

        private Rect GetAnchorsRect(ChartControl chartControl, ChartScale chartScale)
        {
            // An empty Rect is returned until the entry and width anchors exist, which keeps the
            // edge hit test in GetCursor from testing real coordinates.
            if (EntryAnchor == null || WidthAnchor == null)
            {
                return new Rect();
            }

            var chartPanel = chartControl.ChartPanels[chartScale.PanelIndex];
            var entry = EntryAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var stopLoss = StopLossAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var profitTarget = ProfitTargetAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var width = WidthAnchor.GetPoint(chartControl, chartPanel, chartScale, false);

            // The rectangle always starts at the entry X, so a width handle left of entry still
            // yields a rectangle extending to the right.
            var boxWidth = Math.Abs(width.X - entry.X);
            // The vertical span runs from stop to target whichever is higher on screen, and
            // entry's Y is not used. For example, a stop at y 300 and a target at y 120 give top
            // 120 and height 180.
            var miny = Math.Min(stopLoss.Y, profitTarget.Y);
            var maxy = Math.Max(stopLoss.Y, profitTarget.Y);
            var boxHeight = Math.Abs(maxy - miny);

            return new Rect(entry.X, miny, boxWidth, boxHeight);
        }

        public override Cursor GetCursor(NinjaTrader.Gui.Chart.ChartControl chartControl, NinjaTrader.Gui.Chart.ChartPanel chartPanel, NinjaTrader.Gui.Chart.ChartScale chartScale, System.Windows.Point point)
        {
            // An active drag or build fixes the cursor regardless of where the mouse is, so these
            // states are checked before any hit test.
            switch (DrawingState)
            {
                case DrawingState.Moving:
                    return !IsLocked ? Cursors.SizeAll : Cursors.No;
                case DrawingState.Editing:

                    if (!IsLocked)
                    {
                        // Entry can be dragged in both directions, the width handle only sideways,
                        // and the stop and target only vertically.
                        if (_editingAnchor == EntryAnchor)
                        {
                            return Cursors.SizeAll;
                        }
                        return _editingAnchor == WidthAnchor ? Cursors.SizeWE : Cursors.SizeNS;
                    }
                    // A locked tool shows a "no" cursor during a drag but a plain arrow when
                    // merely hovering, as the checks below return.
                    return Cursors.No;
                case DrawingState.Building:
                    return Cursors.Pen;
            }

            // Anchors are tested before lines, so a point near both an anchor and an edge gets the
            // anchor's resize cursor.
            var c = GetClosestAnchor(chartControl, chartPanel, chartScale, _cursorSensitivity, point);
            if (c != null)
            {
                return !IsLocked
                    ? c == EntryAnchor
                        ? Cursors.SizeAll
                        : c == WidthAnchor
                            ? Cursors.SizeWE
                            : Cursors.SizeNS
                    : Cursors.Arrow;
            }

            // Hit test on the segment from entry to the width handle, which is measured from
            // entry's screen point.
            var start = EntryAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var v = WidthAnchor.GetPoint(chartControl, chartPanel, chartScale, false) - start;
            if (DrawingTool.MathHelper.IsPointAlongVector(point, start, v, _cursorSensitivity))
            {
                return !IsLocked ? Cursors.SizeAll : Cursors.Arrow;
            }

            var r = GetAnchorsRect(chartControl, chartScale);
            var p = new[] { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft };
            // Walks the four corners clockwise; the modulo joins the last corner back to the
            // first, so all four edges are tested.
            for (var i = 0; i < p.Length; ++i)
            {
                var p0 = p[i];
                var p1 = p[(i + 1) % p.Length];

                var vector = p1 - p0;
                if (DrawingTool.MathHelper.IsPointAlongVector(point, p0, vector, _cursorSensitivity))
                {
                    return !IsLocked ? Cursors.SizeAll : Cursors.Arrow;
                }
            }
            // Returning null means the point hit nothing, so the tool supplies no cursor of its
            // own.
            return null;
        }

        public override Point[] GetSelectionPoints(NinjaTrader.Gui.Chart.ChartControl chartControl, NinjaTrader.Gui.Chart.ChartScale chartScale)
        {
            var chartPanel = chartControl.ChartPanels[chartScale.PanelIndex];
            // Each anchor is converted to screen coordinates on the panel this tool's scale
            // belongs to.
            var entry = EntryAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var stopLoss = StopLossAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var profitTarget = ProfitTargetAnchor.GetPoint(chartControl, chartPanel, chartScale, false);
            var width = WidthAnchor.GetPoint(chartControl, chartPanel, chartScale, false);

            // These are the handles shown when the tool is selected, in the same order as Anchors.
            return new[] { entry, stopLoss, profitTarget, width };
        }

        #endregion
    }
}

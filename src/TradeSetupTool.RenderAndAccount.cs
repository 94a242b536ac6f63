/*
 * Draws a trade setup on a NinjaTrader chart with Direct2D: entry, stop-loss and target lines,
 * optional shaded zones and info labels, and it ties the tool to the account chosen in Chart
 * Trader. OnRender does one-time wiring at the first render: the Submit Entry menu item,
 * context-menu handlers, the account selector hook and a market data subscription. Every render
 * after that turns the four anchors into pixels and draws from them. Label text is built from the
 * class fields _entryLevelPrice, _stopLossPrice, _profitTargetPrice, _positionCalculatedQty and
 * _tickSize. SetAccount moves the execution and position subscriptions whenever the selected
 * account changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio
{
    public partial class TradeSetupTool : DrawingTool
    {
        /// <summary>
        /// Uses the playback clock when a playback connection exists, so debug timestamps follow
        /// replay time, and falls back to the global clock otherwise.
        /// </summary>
        private DateTime Now => Connection.PlaybackConnection?.Now ?? Core.Globals.Now;

        #region Functions

        public partial class EnumDescriptionConverter : EnumConverter
        {
            private Type enumType;
            public EnumDescriptionConverter(Type type) : base(type)
            {
                enumType = type;
            }

            /// <summary>
            /// Only string sources are accepted for conversion into the enum; any other source type
            /// reports false.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
            {
                return srcType == typeof(string);
            }
        }

        #region Renders

        /// <summary>
        /// Runs on every chart repaint, but the setup block below only runs while _chartControl is
        /// still null. Setting it at once makes later renders skip that block, so handlers are
        /// never attached twice.
        /// </summary>
        public override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            // The chart is first known here, so the menu item, the Chart Trader account and the
            // market data are joined once, at the first render.
            if (_chartControl == null)
            {
                _chartControl = chartControl;

                miSeparator = new Separator();
                miSubmitEntry = new MenuItem { Header = "Submit Entry" };
                miSubmitEntry.Click += miSubmitEntry_Click;
                _chartControl.ContextMenuOpening += ChartControl_ContextMenuOpening;
                _chartControl.ContextMenuClosing += ChartControl_ContextMenuClosing;

                HookChartTraderAccountSelector();

                // If the instrument is still null at the first render, no market data subscription
                // is made, because this block never runs again.
                if (_instrument != null)
                {
                    _marketData = new MarketData(_instrument);
                    _marketData.Update += OnMarketData;
                }
            }

            // Nothing is drawn until the first click has placed the entry.
            if (EntryAnchor.IsEditing)
                return;

            // Anchors are converted to pixel coordinates in the panel that owns this scale. Only
            // the X of the width anchor matters, as the right edge of every zone and line.
            ChartPanel chartPanel = chartControl.ChartPanels[chartScale.PanelIndex];
            Point entry = EntryAnchor.GetPoint(chartControl, chartPanel, chartScale);
            Point stopLoss = StopLossAnchor.GetPoint(chartControl, chartPanel, chartScale);
            Point profitTarget = ProfitTargetAnchor.GetPoint(chartControl, chartPanel, chartScale);
            double right = WidthAnchor.GetPoint(chartControl, chartPanel, chartScale).X;

            // Zones and lines span from the entry to the width handle.
            if (FillZones)
            {
                // Both zones start at the entry X. For example, entry.Y 200 and level Y 260 give a
                // rectangle with its top at 200 and a height of 60, because Math.Min picks the
                // upper edge on a Y axis that grows downward.
                DrawZone(entry, stopLoss.Y, right, StopLossLineStroke);
                DrawZone(entry, profitTarget.Y, right, TargetLineStroke);
            }

            DrawLevelLine(entry.X, entry.Y, right, EntryLineStroke);
            DrawLevelLine(entry.X, stopLoss.Y, right, StopLossLineStroke);
            DrawLevelLine(entry.X, profitTarget.Y, right, TargetLineStroke);

            DrawPriceText(entry, _entryLevelPrice, GetEntryString(), EntryLineStroke, chartControl, chartPanel, chartScale);
            DrawPriceText(stopLoss, _stopLossPrice, GetStopLossString(), StopLossLineStroke, chartControl, chartPanel, chartScale);
            DrawPriceText(profitTarget, _profitTargetPrice, GetTargetString(), TargetLineStroke, chartControl, chartPanel, chartScale);
        }

        private void DrawZone(Point entry, double levelY, double right, NinjaTrader.Gui.Stroke stroke)
        {
            var brush = stroke.Brush.ToDxBrush(RenderTarget);
            // ZonesOpacity is treated as a percentage, so 25 becomes an opacity of 0.25.
            brush.Opacity = ZonesOpacity / 100f;

            RenderTarget.FillRectangle(new SharpDX.RectangleF((float)entry.X, (float)Math.Min(entry.Y, levelY), (float)(right - entry.X), (float)Math.Abs(levelY - entry.Y)), brush);

            // The device brush is created anew on each call and disposed right after drawing, so
            // no Direct2D resource outlives the render.
            brush.Dispose();
        }

        private void DrawLevelLine(double left, double y, double right, NinjaTrader.Gui.Stroke stroke)
        {
            var brush = stroke.Brush.ToDxBrush(RenderTarget);

            // The line is horizontal at y, from the entry X to the width handle, drawn with the
            // stroke's width.
            RenderTarget.DrawLine(new SharpDX.Vector2((float)left, (float)y), new SharpDX.Vector2((float)right, (float)y), brush, stroke.Width);

            brush.Dispose();
        }

        private void DrawPriceText(Point point, double price, string text, NinjaTrader.Gui.Stroke stroke, ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale)
        {
            // With WhenSelected visibility, labels appear only while the tool is selected.
            if (!IsSelected && TextVisibility == TEXT_VISIBILITY.WhenSelected) return;

            // Nothing is drawn when the tool has no attached chart bars.
            ChartBars attachedToChartBars = GetAttachedToChartBars();

            if (attachedToChartBars == null) return;

            // The label's X comes from the entry and width anchors, not from the point passed in;
            // only point.Y from the caller is kept.
            Point entry = EntryAnchor.GetPoint(chartControl, chartPanel, chartScale);
            Point width = WidthAnchor.GetPoint(chartControl, chartPanel, chartScale);
            var textFormat = TextFont.ToDirectWriteTextFormat();
            textFormat.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;
            textFormat.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;
            textFormat.WordWrapping = SharpDX.DirectWrite.WordWrapping.NoWrap;

            // The layout is used only to measure the text's width and height for placement.
            SharpDX.DirectWrite.TextLayout txtLayout = new SharpDX.DirectWrite.TextLayout(Core.Globals.DirectWriteFactory, text, textFormat, chartPanel.H, textFormat.FontSize);

            // With entry.X 100, width.X 300 and a text width of 50: Left gives 102, Right gives
            // 300 - 50 - 4 = 246, and Center gives 200 - 25 = 175.
            switch (TextAlignment)
            {
                case TEXT_ALIGNMENT.Left:
                    point.X = entry.X + 2;
                    break;
                case TEXT_ALIGNMENT.Right:
                    point.X = width.X - txtLayout.Metrics.Width - 4;
                    break;
                case TEXT_ALIGNMENT.Center:
                    point.X = (entry.X + width.X) / 2 - txtLayout.Metrics.Width / 2;
                    break;
            }

            // Shifts the label up by half its height so it sits centered on the level line.
            point.Y = point.Y - txtLayout.Metrics.Height / 2;

            var contrastTextBrush = GetContrastTextBrush(stroke.Brush).ToDxBrush(RenderTarget);
            var backgroundBrush = stroke.Brush.ToDxBrush(RenderTarget);

            // Centered labels get a pill shape. A circle of radius (height + 2) / 2 sits on each
            // end of the background rectangle, one at its left edge and one at its right edge (x +
            // width + 4). A text height of 14 gives a radius of 8.
            if (TextAlignment == TEXT_ALIGNMENT.Center)
            {
                float circleX = (float)point.X;
                float centerPointY = (float)point.Y + (txtLayout.Metrics.Height + 2) / 2;
                float circleRadius = (txtLayout.Metrics.Height + 2) / 2;

                var leftCircle = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(circleX, centerPointY), circleRadius, circleRadius);
                RenderTarget.FillEllipse(leftCircle, backgroundBrush);

                circleX = circleX + txtLayout.Metrics.Width + 4;
                var rightCircle = new SharpDX.Direct2D1.Ellipse(new SharpDX.Vector2(circleX, centerPointY), circleRadius, circleRadius);
                RenderTarget.FillEllipse(rightCircle, backgroundBrush);
            }

            // The background is padded by 4 pixels in width and 2 in height. The text is then
            // drawn centered in it through the format's alignments.
            var backgroundRect = new SharpDX.RectangleF((float)point.X, (float)point.Y, txtLayout.Metrics.Width + 4, txtLayout.Metrics.Height + 2);

            RenderTarget.FillRectangle(backgroundRect, backgroundBrush);

            RenderTarget.DrawText(text, textFormat, backgroundRect, contrastTextBrush);

            contrastTextBrush.Dispose();
            backgroundBrush.Dispose();
            txtLayout.Dispose();
            textFormat.Dispose();
        }

        /// <summary>
        /// Chooses black or white text by the background's perceived brightness with the
        /// 0.299/0.587/0.114 luminance weights. Brushes that are not solid colors always get white.
        /// </summary>
        private System.Windows.Media.Brush GetContrastTextBrush(System.Windows.Media.Brush background)
        {
            if (!(background is SolidColorBrush solidColorBrush))
            {
                return Brushes.White;
            }

            Color color = solidColorBrush.Color;

            // Pure yellow (255,255,0) gives about 0.886, so the text is black. Pure blue (0,0,255)
            // gives 0.114, so the text is white.
            double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;

            return luminance > 0.5 ? Brushes.Black : Brushes.White;
        }
        #endregion

        #region Strings
        /// <summary>
        /// Joins each enabled piece, each ending in a space. With every flag off, the result is
        /// empty.
        /// </summary>
        private string GetEntryString()
        {
            string text = "";

            if (VisibleInfoDirection)
            {
                text += _dir == LONG ? "LONG " : _dir == SHORT ? "SHORT " : "";
            }

            if (VisibleInfoQuantity)
            {
                text += String.Format("Qty: {0} ", _positionCalculatedQty);
            }
            
            if(VisibleInfoRR)
            {
                // Reward over risk. Entry 100, stop 98 and target 106 give 6 / 2 = 3.00. When
                // entry equals stop, RR is 0 instead of dividing by zero.
                var RR = _entryLevelPrice != _stopLossPrice ? Math.Abs(_entryLevelPrice - _profitTargetPrice) / Math.Abs(_entryLevelPrice - _stopLossPrice) : 0;

                text += String.Format("RR: {0:F2} ", RR);
            }

            if(VisibleInfoCommission)
            {
                // Only the first commission template is read. Its per-unit rate is multiplied by
                // the quantity, and the part is left out when the template has no entry for this
                // master instrument.
                if (Commission.All.Count > 0 && _instrument != null && Commission.All[0].ByMasterInstrument.ContainsKey(_instrument.MasterInstrument))
                {
                    var commissionProductValue = Commission.All[0].ByMasterInstrument[_instrument.MasterInstrument].PerUnit * _positionCalculatedQty;
                    text += String.Format("Comm: {0} ", Core.Globals.FormatCurrency(commissionProductValue));
                }
            }

            return text;
        }

        private string GetStopLossString()
        {
            string text = "STOP ";

            // The distance is in price points; the tick count is derived further down by dividing
            // by _tickSize.
            var points = Math.Abs(_entryLevelPrice - _stopLossPrice);
            // The stop amount is negated to show a loss. For example, 2 points × quantity 3 ×
            // point value 50 gives -300. With no instrument the amount is 0.
            var rangeProductValue = -1 * points * _positionCalculatedQty * (_instrument != null ? _instrument.MasterInstrument.PointValue : 0);

            // The tick count follows the points when both are enabled and stands alone otherwise.
            // Points 0.5 with _tickSize 0.25 give "2T". A tick size of zero or less drops the tick
            // part.
            if (VisibleInfoRangePoints)
            {
                text += _instrument != null ? String.Format("{0} ", _instrument.MasterInstrument.FormatPrice(points)) : "";
                if (VisibleInfoRangeTicks)
                {
                    text += _tickSize > 0 ? String.Format("{0}T ", (int)(Math.Round(points / _tickSize))) : "";
                }
            } else if (VisibleInfoRangeTicks)
            {
                text += _tickSize > 0 ? String.Format("{0}T ", (int)(Math.Round(points / _tickSize))) : "";
            }

            if (VisibleInfoAmount)
            {
                text += String.Format("{0}", Core.Globals.FormatCurrency(rangeProductValue));
            }

            return text;
        }

        private string GetTargetString()
        {
            string text = "TARGET ";
            
            var points = Math.Abs(_entryLevelPrice - _profitTargetPrice);
            // Built the same way as the stop text, but the target amount stays positive as a gain.
            var rangeProductValue = points * _positionCalculatedQty * (_instrument != null ? _instrument.MasterInstrument.PointValue : 0);
            
            if (VisibleInfoRangePoints)
            {
                text += _instrument != null ? String.Format("{0} ", _instrument.MasterInstrument.FormatPrice(points)) : "";
                if (VisibleInfoRangeTicks)
                {
                    text += _tickSize > 0 ? String.Format("{0}T ", (int)(Math.Round(points / _tickSize))) : "";
                }
            }
            else if (VisibleInfoRangeTicks)
            {
                text += _tickSize > 0 ? String.Format("{0}T ", (int)(Math.Round(points / _tickSize))) : "";
            }

            if (VisibleInfoAmount)
            {
                text += String.Format("{0}", Core.Globals.FormatCurrency(rangeProductValue));
            }

            return text;
        }

        #endregion

        /// <summary>
        /// Only Working and Accepted count as active; filled, cancelled and all other states do
        /// not.
        /// </summary>
        private bool IsActiveOrder(Order order)
        {
            return order.OrderState == OrderState.Working || order.OrderState == OrderState.Accepted;
        }

        /// <summary>
        /// The two outputs are independent. With log set, the text goes to the NinjaTrader log at
        /// Error, or at Warning when warning is set. With DebugInfo set, it also goes to output tab
        /// 1 with a timestamp. With neither set, nothing is written.
        /// </summary>
        private void DebugMessage(string text, bool log = false, bool warning = false)
        {
            var header = String.Format("[{0}]", Tag);

            var timestamp = Now.ToString();

            if(log)
            {
                NinjaScript.Log(String.Format("{0} {1}", header, text), warning ? LogLevel.Warning : LogLevel.Error);
            }

            if(DebugInfo)
            {
                NinjaTrader.Code.Output.Process(String.Format("{0} {1} : {2}", header, timestamp, text), PrintTo.OutputTab1);
            }
        }

        /// <summary>
        /// Finds the Chart window hosting this chart control and then the Chart Trader account
        /// selector by its element name. When found, it follows selection changes and applies the
        /// current selection at once. Failures go only to debug output because log is false.
        /// </summary>
        private void HookChartTraderAccountSelector()
        {
            var chartWindow = System.Windows.Window.GetWindow(_chartControl.Parent) as Chart;

            if (chartWindow != null)
            {
                _chartTraderAccountSelector = chartWindow.FindFirst("ChartTraderControlAccountSelector") as AccountSelector;

                if (_chartTraderAccountSelector != null)
                {
                    _chartTraderAccountSelector.SelectionChanged += chartTraderAccountSelector_SelectionChanged;
                    SetAccount();
                }
                else
                {
                    this.DebugMessage("_chartTraderAccountSelector not found");
                }
            }
            else
            {
                this.DebugMessage("_chartWindow not found");
            }
        }

        /// <summary>
        /// Follows the account chosen in Chart Trader: moves the fill and position subscriptions to it,
        /// takes its open position in this instrument and enables Submit Entry only while an account is set.
        /// </summary>
        private void SetAccount()
        {
            var account = _chartTraderAccountSelector.SelectedAccount;

            // Returning on an unchanged account keeps the event handlers from being attached
            // twice.
            if (account == _account)
                return;

            if (_account != null)
            {
                // Handlers come off the old account before switching, so its fills and position
                // changes stop arriving.
                _account.ExecutionUpdate -= OnAccountExecutionUpdate;
                _account.PositionUpdate -= OnAccountPositionUpdate;
            }

            _account = account;
            // The position is cleared first so the old account's position never lingers, even when
            // the new account is null.
            _position = null;

            if (_account == null)
            {
                DisableSubmitEntryMenuItem();
                return;
            }

            _account.ExecutionUpdate += OnAccountExecutionUpdate;
            _account.PositionUpdate += OnAccountPositionUpdate;
            // Takes the first position whose instrument equals this tool's instrument, or null
            // when the account holds none.
            _position = _account.Positions.FirstOrDefault(IsPositionOfInstrument);
            EnableSubmitEntryMenuItem();
        }

        private bool IsPositionOfInstrument(Position p)
        {
            return p.Instrument == this._instrument;
        }

        /// <summary>
        /// The null check makes this a no-op if it runs before the menu item has been created.
        /// </summary>
        private void DisableSubmitEntryMenuItem()
        {
            if (miSubmitEntry != null)
            {
                miSubmitEntry.IsEnabled = false;
            }
        }

        /// <summary>
        /// Guarded like the disable call, so enabling before the menu item exists does nothing.
        /// </summary>
        private void EnableSubmitEntryMenuItem()
        {
            if (miSubmitEntry != null)
            {
                miSubmitEntry.IsEnabled = true;
            }
        }
        #endregion
    }    
}

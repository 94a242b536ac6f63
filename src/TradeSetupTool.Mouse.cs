/*
 * Handles mouse input for a trade setup drawing made of entry, stop-loss, profit-target and width
 * anchors. While the drawing is being built, one click fixes the entry and seeds the other anchors
 * from it. A later click fixes the stop and derives the target from the _rr multiplier, after
 * which the drawing becomes Normal. In Normal state a click either picks an anchor to edit or
 * starts moving the whole drawing. Mouse moves then reposition that anchor within limits set by
 * the entry, and mouse up returns to Normal. Prices are rounded to the instrument's tick size
 * throughout.
 */
using System;
using System.Linq;
using System.Windows;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio
{
    public partial class TradeSetupTool : DrawingTool
    {
        /// <summary>
        /// Drives the drawing's state machine on each click, returning early without an instrument
        /// because every branch rounds prices through _instrument.MasterInstrument.
        /// </summary>
        public override void OnMouseDown(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, ChartAnchor dataPoint)
        {
            if (_instrument is null)
                return;

            switch (DrawingState)
            {
                case DrawingState.Building:
                    if (EntryAnchor.IsEditing)
                    {
                        // The entry takes the clicked point, then lends its time and price to the
                        // other three anchors so none keeps stale values before it is placed.
                        dataPoint.CopyDataValues(EntryAnchor);
                        EntryAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(EntryAnchor.Price);
                        EntryAnchor.CopyDataValues(StopLossAnchor); // default value
                        EntryAnchor.CopyDataValues(ProfitTargetAnchor); // default value
                        EntryAnchor.CopyDataValues(WidthAnchor); // default value

                        // Clearing this flag keeps later Building clicks out of this branch.
                        EntryAnchor.IsEditing = false;

                        Point point = EntryAnchor.GetPoint(chartControl, chartPanel, chartScale);
                        // The width anchor is put _zoneWidth pixels right of the entry at the same
                        // height, then snapped to the entry's rounded price and a whole slot
                        // index.
                        WidthAnchor.UpdateFromPoint(new Point(point.X + _zoneWidth, point.Y), chartControl, chartScale);
                        WidthAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(EntryAnchor.Price);
                        WidthAnchor.SlotIndex = Math.Round(WidthAnchor.SlotIndex);
                        WidthAnchor.IsEditing = false;
                    } 
                    else if (StopLossAnchor.IsEditing)
                    {
                        dataPoint.CopyDataValues(StopLossAnchor);
                        StopLossAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(StopLossAnchor.Price);
                        StopLossAnchor.SlotIndex = Math.Round(StopLossAnchor.SlotIndex);
                        StopLossAnchor.IsEditing = false;

                        // The target mirrors the risk on the far side of the entry, scaled by _rr.
                        // For example, with entry 100, stop 98 and _rr 2, the target is 100 + 2 ×
                        // 2 = 104; with entry 100 and stop 102 it is 100 − 2 × 2 = 96.
                        if (EntryAnchor.Price > StopLossAnchor.Price)
                            ProfitTargetAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(EntryAnchor.Price + (EntryAnchor.Price - StopLossAnchor.Price) * _rr); // default value
                        else
                            ProfitTargetAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(EntryAnchor.Price - (StopLossAnchor.Price - EntryAnchor.Price) * _rr); // default value

                        ProfitTargetAnchor.IsEditing = false;
                    }


                    // Building only ends once no anchor is flagged as editing; the drawing is then
                    // finished and deselected.
                    if (Anchors.Any(a => a.IsEditing)) // if any anchor is currently being edited, return
                        return;

                    DrawingState = DrawingState.Normal;
                    IsSelected = false;

                    break;

                case DrawingState.Normal:
                    Point point2 = dataPoint.GetPoint(chartControl, chartPanel, chartScale);

                    // Looks for an anchor within _cursorSensitivity of the click; when one is
                    // found, later mouse moves edit only that anchor.
                    _editingAnchor = GetClosestAnchor(chartControl, chartPanel, chartScale, _cursorSensitivity, point2);

                    if (_editingAnchor is not null)
                    {
                        _editingAnchor.IsEditing = true;
                        DrawingState = DrawingState.Editing;
                    }
                    else
                    {
                        // If no cursor is available, set 'IsSelected = false'
                        if (GetCursor(chartControl, chartPanel, chartScale, point2) is null)
                            IsSelected = false;
                        else
                            DrawingState = DrawingState.Moving;
                    }

                    break;
            }
        }

        public override void OnMouseMove(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, ChartAnchor dataPoint)
        {
            // A locked drawing still follows the mouse while it is first being built, but ignores
            // moves afterwards.
            if (!IsVisible || (IsLocked && DrawingState != DrawingState.Building) || _instrument is null)
                return;

            switch (DrawingState)
            {
                case DrawingState.Building:
                    if (EntryAnchor.IsEditing)
                    {
                        dataPoint.CopyDataValues(EntryAnchor);
                        EntryAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(EntryAnchor.Price);
                    }
                    else if (StopLossAnchor.IsEditing)
                    {
                        dataPoint.CopyDataValues(StopLossAnchor);
                        StopLossAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(StopLossAnchor.Price);
                        // While the stop is being placed it stays on the entry's time, and the
                        // width anchor follows the mouse horizontally at the entry price, so the
                        // zone's width is set in the same gesture.
                        StopLossAnchor.Time = EntryAnchor.Time;
                        dataPoint.CopyDataValues(WidthAnchor);
                        WidthAnchor.Price = EntryAnchor.Price;
                    }

                    break;

                case DrawingState.Editing:
                    if(_editingAnchor is not null)
                    {
                        Point point;

                        point = dataPoint.GetPoint(chartControl, chartPanel, chartScale);

                        if(_editingAnchor == EntryAnchor)
                        {
                            double price;

                            // The entry is clamped to stay at least one tick inside the stop and
                            // the target. For example, with a long setup where the stop is 98, the
                            // target is 104 and the tick size is 0.25, the entry is held between
                            // 98.25 and 103.75.
                            if (EntryAnchor.Price > StopLossAnchor.Price)
                                price = Math.Max(StopLossAnchor.Price + _tickSize, Math.Min(ProfitTargetAnchor.Price - _tickSize, dataPoint.Price));
                            else
                                price = Math.Max(ProfitTargetAnchor.Price + _tickSize, Math.Min(StopLossAnchor.Price - _tickSize, dataPoint.Price));

                            dataPoint.CopyDataValues(EntryAnchor);
                            EntryAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(price);

                            WidthAnchor.Price = EntryAnchor.Price;
                            StopLossAnchor.Time = EntryAnchor.Time;
                            ProfitTargetAnchor.Time = EntryAnchor.Time;
                        }
                        else if(_editingAnchor == StopLossAnchor)
                        {
                            double price;

                            // The stop's current side of the entry decides the clamp, so the stop
                            // can approach within one tick of the entry but never cross it. Its
                            // price is read from the pixel Y through the chart scale.
                            if (EntryAnchor.Price > StopLossAnchor.Price)
                                price = Math.Min(EntryAnchor.Price - _tickSize, chartScale.GetValueByY((float)point.Y));
                            else
                                price = Math.Max(EntryAnchor.Price + _tickSize, chartScale.GetValueByY((float)point.Y));

                            dataPoint.CopyDataValues(StopLossAnchor);
                            StopLossAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(price);
                            StopLossAnchor.Time = EntryAnchor.Time;
                        }
                        else if (_editingAnchor == ProfitTargetAnchor)
                        {
                            double price;

                            // The target is clamped in the same way, keeping its own side of the
                            // entry and staying at least one tick away from it.
                            if (EntryAnchor.Price > ProfitTargetAnchor.Price)
                                price = Math.Min(chartScale.GetValueByY((float)point.Y), EntryAnchor.Price - _tickSize);
                            else
                                price = Math.Max(chartScale.GetValueByY((float)point.Y), EntryAnchor.Price + _tickSize);

                            dataPoint.CopyDataValues(ProfitTargetAnchor);
                            ProfitTargetAnchor.Time = EntryAnchor.Time;
                            ProfitTargetAnchor.Price = _instrument.MasterInstrument.RoundToTickSize(price);
                        }
                        else if (_editingAnchor == WidthAnchor)
                        {
                            dataPoint.CopyDataValues(WidthAnchor);
                            WidthAnchor.Price = EntryAnchor.Price;

                            // The width anchor can never sit left of the entry, so the zone cannot
                            // have a negative width.
                            if (WidthAnchor.Time < EntryAnchor.Time)
                                WidthAnchor.Time = EntryAnchor.Time;
                        }
                    }

                    break;

                // Moving the shape
                case DrawingState.Moving:
                    // Every anchor is shifted by the offset from InitialMouseDownAnchor to the
                    // current point, so the shape moves without changing its form.
                    foreach (ChartAnchor anchor in Anchors)
                    {
                        anchor.MoveAnchor(InitialMouseDownAnchor, dataPoint, chartControl, chartPanel, chartScale, this);
                    }

                    break;
            }
        }

        public override void OnMouseUp(ChartControl chartControl, ChartPanel chartPanel, ChartScale chartScale, ChartAnchor dataPoint)
        {
            // During building, anchors are committed on mouse down, so releasing the button must
            // not end the build.
            if (DrawingState == DrawingState.Building)
                return;

            if (DrawingState == DrawingState.Editing || DrawingState == DrawingState.Moving)
                DrawingState = DrawingState.Normal;

            // Releasing the button clears the edit flag and drops the reference, so the next
            // Normal click picks its anchor afresh.
            if (_editingAnchor is not null)
            {
                _editingAnchor.IsEditing = false;
            }

            _editingAnchor = null;
        }
    }
}

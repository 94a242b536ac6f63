/*
 * Event and data handlers for a chart drawing tool that places entry, stop-loss, profit-target and
 * width anchors and can submit an entry from the chart's context menu. OnStateChange sets the
 * defaults, and at termination it detaches the market-data, account, menu and account-selector
 * handlers. The context-menu handlers add the submit item only while the tool is selected, and
 * remove it when the menu closes. InitAccount queues the account-selector hook on the UI thread.
 * OnMarketData caches the quotes and keeps the stop and target orders in line with the filled
 * quantity in _filled: it cancels them while nothing is filled, and resizes them to match the fill
 * otherwise.
 */
#region Using declarations
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.DrawingTools;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.Gui.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using DashStyleHelper = NinjaTrader.Gui.DashStyleHelper;
#endregion



//This namespace holds Drawing tools in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio
{
	public partial class TradeSetupTool : DrawingTool
	{
		#region Event handlers
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Name = "Trade Setup Tool";
				// Starting in Building makes the next chart clicks place the anchors instead of
				// acting on a finished drawing.
				DrawingState = DrawingState.Building;
				
				// The first click places entry and width, the second the stop and the target.
				EntryAnchor = new ChartAnchor { IsEditing = true, DisplayName = "Entry" };
				StopLossAnchor = new ChartAnchor { IsEditing = true, DisplayName = "Stop Loss" };
				ProfitTargetAnchor = new ChartAnchor { IsEditing = true, DisplayName = "Profit Target" };
				WidthAnchor = new ChartAnchor { IsEditing = true, DisplayName = "Width" };
				
				DebugInfo = false;
				
				VisibleInfoDirection = true;
				VisibleInfoRangePoints = true;
				VisibleInfoRangeTicks = true;
				VisibleInfoQuantity = true;
				VisibleInfoAmount = true;
				VisibleInfoCommission = true;
				VisibleInfoRR = true;
				
				QuantityCalculation = QUANTITY_MODE.FixedContracts;
				FixedContracts = 1;
				RiskPerTrade = 100;
				
				EntryLineStroke = new Stroke(Brushes.DodgerBlue, DashStyleHelper.Solid, 2);
				StopLossLineStroke = new Stroke(Brushes.Red, DashStyleHelper.Solid, 2);
				TargetLineStroke = new Stroke(Brushes.LimeGreen, DashStyleHelper.Solid, 2);
				FillZones = true;
				ZonesOpacity = 20;
				TextVisibility = TEXT_VISIBILITY.AlwaysVisible;
				TextAlignment = TEXT_ALIGNMENT.Center;
				TextFont = new SimpleFont("Arial", 12);
			}
			else if (State == State.Terminated)
			{
				// Undoes the subscriptions of the first render and of SetAccount.
				if (_marketData != null)
					_marketData.Update -= OnMarketData;
				
				// Account events are detached right away on the calling thread. Only the WPF
				// objects below need the dispatcher.
				if (_account != null)
				{
					_account.ExecutionUpdate -= OnAccountExecutionUpdate;
					_account.PositionUpdate -= OnAccountPositionUpdate;
				}
				
				// The UI detach below needs the chart control's dispatcher, so it is skipped when
				// no control was stored.
				if (_chartControl == null)
					return;
				
				// The chart control and the menu item belong to the UI thread. InvokeAsync queues
				// the detach there without blocking termination.
				_chartControl.Dispatcher.InvokeAsync(() =>
				{
					_chartControl.ContextMenuOpening -= ChartControl_ContextMenuOpening;
					_chartControl.ContextMenuClosing -= ChartControl_ContextMenuClosing;
					miSubmitEntry.Click -= miSubmitEntry_Click;
					
					if (_chartTraderAccountSelector != null)
					{
						// InitAccount may have hooked the selector a second time.
						_chartTraderAccountSelector.SelectionChanged -= chartTraderAccountSelector_SelectionChanged;
						_chartTraderAccountSelector.SelectionChanged -= chartTraderAccountSelector_SelectionChanged;
					}
				});
			}
		}
		
		/// <summary>
		/// Both items leave the shared chart menu on every close. The Contains checks keep this
		/// harmless when opening did not add them because the tool was not selected.
		/// </summary>
		private void ChartControl_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			if (_chartControl.ContextMenu.Items.Contains(miSeparator))
				_chartControl.ContextMenu.Items.Remove(miSeparator);			
			if (_chartControl.ContextMenu.Items.Contains(miSubmitEntry))
				_chartControl.ContextMenu.Items.Remove(miSubmitEntry);
		}
		/// <summary>
		/// The Contains checks stop duplicate entries if opening fires again before a close removed
		/// the items.
		/// </summary>
		private void ChartControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (!IsSelected)
				return;
			
			if (!_chartControl.ContextMenu.Items.Contains(miSeparator))
				_chartControl.ContextMenu.Items.Add(miSeparator);
			
			if (!_chartControl.ContextMenu.Items.Contains(miSubmitEntry))
				_chartControl.ContextMenu.Items.Add(miSubmitEntry);
		}

		private void miSubmitEntry_Click(object sender, RoutedEventArgs e)
		{
			SubmitEntry();
		}

		/// <summary>
		/// The flag is set only after a chart control exists. A call made before that returns
		/// without setting it, so a later call can still hook the selector.
		/// </summary>
		private void InitAccount()
		{
			try
			{
				if (_isAccountInitialized)
					return;
				
				if (_chartControl == null)
					return;
					
				// The flag is set as soon as the hook is queued, not when it has run, so repeated
				// calls never queue it twice.
				_chartControl.Dispatcher.InvokeAsync(() => HookChartTraderAccountSelector());
				
				_isAccountInitialized = true;
			}
			catch (Exception ex)
			{
				DebugMessage(string.Format("InitAccount === Exception: {0}", ex));
			}
		}		
		private void chartTraderAccountSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetAccount();
		}
		#endregion

		#region Data handlers
		private void OnMarketData(object sender, MarketDataEventArgs e)
		{
			try
			{
				if (e.MarketDataType == MarketDataType.Ask)
					_ask = e.Price;
				
				else if (e.MarketDataType == MarketDataType.Bid)
					_bid = e.Price;
				
				else if (e.MarketDataType == MarketDataType.Last)
					_last = e.Last;
				
				// Quotes are still cached above when there is no account. Only order handling
				// needs one.
				if (_account == null)
					return;
				
				// With nothing filled, any active stop or target is cancelled. Each tick repeats
				// the check, but Cancel is sent only while IsActiveOrder still reports the order
				// active.
				if (_filled == 0)
				{
					// Stop loss
					if (_stopLoss != null)
					{
						if (IsActiveOrder(_stopLoss))
						{
							DebugMessage(string.Format("OnMarketData === Cancel {0} {1} @ {2} due _filled: {3}",
								_stopLoss.Name, _stopLoss.Quantity, _stopLoss.StopPrice, _filled));
							
							_account.Cancel(new[] { _stopLoss });
						}
					}
					
					// Profit target
					if (_profitTarget != null)
					{
						if (IsActiveOrder(_profitTarget))
						{
							DebugMessage(string.Format("OnMarketData === Cancel {0} {1} @ {2} due _filled: {3}",
								_profitTarget.Name, _profitTarget.Quantity, _profitTarget.LimitPrice, _filled));
							
							_account.Cancel(new[] { _profitTarget });
						}
					}
					
					return;
				}
				
				if (_position == null)
					return;
				
				// A negative fill count also ends here, so exits are resized only for a positive
				// fill.
				if (_filled <= 0)
					return;
				
				// Stop loss
				if (_stopLoss != null)
				{
					if (IsActiveOrder(_stopLoss))
					{
						// Example: the entry is for 3 and 2 have filled, so _filled is 2. The stop
						// for 3 gets QuantityChanged 2 and is changed at the same stop price.
						// Later ticks send nothing more once its Quantity reads 2.
						if (_stopLoss.Quantity != _filled)
						{
							DebugMessage(string.Format("OnMarketData === Change {0} {1} @ {2} to {3} @ {4} due Quantity",
								_stopLoss.Name, _stopLoss.Quantity, _stopLoss.StopPrice, _filled, _stopLoss.StopPrice));
							_stopLoss.QuantityChanged = _filled;							
							_account.Change(new[] { _stopLoss });
						}
					}
				}
				
				// Profit target
				if (_profitTarget != null)
				{
					// The target follows the same rule as the stop, keeping its limit price and
					// only matching the filled quantity.
					if (IsActiveOrder(_profitTarget))
					{
						if (_profitTarget.Quantity != _filled)
						{
							DebugMessage(string.Format("OnMarketData === Change {0} {1} @ {2} to {3} @ {4} due Quantity",
								_profitTarget.Name, _profitTarget.Quantity, _profitTarget.LimitPrice, _filled,  _profitTarget.LimitPrice));
							_profitTarget.QuantityChanged = _filled;							
							_account.Change(new[] { _profitTarget });
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions are logged and swallowed, so a failure in order handling does not
				// escape the market-data event.
				DebugMessage(string.Format("OnMarketData === Exception:\n{0}", ex));
			}
		}
		#endregion
	}
}

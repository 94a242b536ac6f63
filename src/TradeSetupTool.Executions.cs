/*
 * Handles account execution events for one account and, when one is set, one instrument, so that a
 * stop-loss and profit-target bracket stays sized to the quantity still open. Each execution id is
 * counted once. Each execution updates a signed real position and a separate _filled count. Entry
 * fills create and submit both bracket orders on the first fill and resize them on later fills.
 * Exit, stop and target fills lower _filled, resize the other bracket order, or cancel what
 * remains once _filled reaches zero. Exceptions are logged and not rethrown out of the event
 * handler.
 */
#region Using declarations

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using Orientation = System.Windows.Controls.Orientation;

#endregion

namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio {
	public partial class TradeSetupTool : DrawingTool	{	
	    protected void OnAccountExecutionUpdate(object sender, ExecutionEventArgs e)
        {
     		try 
            {
				// Executions from other accounts are ignored; the instrument filter below applies
				// only once _instrument has been set.
				if(e.Execution.Account != _account) return;
				if(_instrument != null && e.Execution.Instrument != _instrument) return;
			    
				if(_executionsIds == null) _executionsIds = new List<string>();
				// Execution ids are remembered so an execution delivered twice does not change the
				// quantities twice; the list is created on first use and searched linearly.
				if(_executionsIds.Contains(e.ExecutionId)) return;

				_executionsIds.Add(e.ExecutionId);
				
				// The old value is kept so the unlock check below can detect the move from a
				// nonzero position to flat.
				var previousPositionRealQty = _positionRealQty;

				// Long executions add and all others subtract, e.g. a real quantity of 2 followed
				// by a short execution of 2 gives 0.
				if (e.MarketPosition == MarketPosition.Long)
					_positionRealQty = _positionRealQty + e.Quantity;
				else
					_positionRealQty = _positionRealQty - e.Quantity;
				
				DebugMessage(string.Format("OnAccountExecutionUpdate === {0}", e.Execution), false, false);
				
				// Unlocking happens only on the transition to flat while locked; a position that
				// was already zero does not unlock it.
				if(previousPositionRealQty != 0 && _positionRealQty == 0 && IsLocked)
				{
					DebugMessage(string.Format("OnAccountExecutionUpdate === _positionRealQty: {0} IsLocked: {1}", _positionRealQty, IsLocked), false, false);
					IsLocked = false;
				}
				
				// Branches are tested in this order: a name containing Exit or Close, the stop
				// order itself, a name containing Target, the entry order, then unnamed orders.
				// The substring matches are case-sensitive.
				if(e.Execution.Name.Contains("Exit") || e.Execution.Name.Contains("Close"))
				{
					_filled = _filled - e.Quantity;
					
					DebugMessage(string.Format("OnAccountExecutionUpdate === Filled {0}", _filled), false, false);
					
					// This branch resizes nothing; it only cancels the still-active bracket orders
					// once the filled count is exactly zero.
					if(_filled == 0)
					{
						if(_stopLoss != null && IsActiveOrder(_stopLoss))
						{
							DebugMessage(string.Format("OnAccountExecutionUpdate === Cancel \"{0}\" {1} @ {2} due \"{3}\" execution",
									_stopLoss.Name, _stopLoss.Quantity, _stopLoss.StopPrice, e.Execution.Name), false, false);	
								
							_account.Cancel(new [] { _stopLoss }); 
						}

						if(_profitTarget != null)
						{
							if(IsActiveOrder(_profitTarget))
							{
								DebugMessage(string.Format("OnAccountExecutionUpdate === Cancel \"{0}\" {1} @ {2} due \"{3}\" execution",
									_profitTarget.Name, _profitTarget.Quantity, _profitTarget.LimitPrice, e.Execution.Name), false, false);	
								
								_account.Cancel(new [] { _profitTarget });
							}
						}
					}
				}
				else if(e.Execution.Order == _stopLoss)
				{
						_filled = _filled - e.Quantity;
						DebugMessage(string.Format("OnAccountExecutionUpdate === Filled {0}", _filled), false, false);
						
						// A partial stop fill resizes the target to what is still filled, so the
						// target cannot overfill; it is cancelled once the filled count reaches zero.
						if(_filled == 0)
						{
							if(_profitTarget != null && IsActiveOrder(_profitTarget))
							{
								DebugMessage(string.Format("OnAccountExecutionUpdate === Cancel \"{0}\" {1} @ {2} due \"{3}\" execution",
									_profitTarget.Name, _profitTarget.Quantity, _profitTarget.LimitPrice, e.Execution.Name), false, false);	
							
								_account.Cancel(new [] { _profitTarget }); 
							}
						}
						else if(_filled > 0 && _profitTarget != null && IsActiveOrder(_profitTarget) && _profitTarget.Quantity != _filled)
						{
							DebugMessage(string.Format("OnAccountExecutionUpdate === Change \"{0}\" {1} @ {2} to {3} @ {4} due Quantity",
								_profitTarget.Name, _profitTarget.Quantity, _profitTarget.LimitPrice, _filled, _profitTarget.LimitPrice), false, false);
							
							_profitTarget.QuantityChanged = _filled;
							_account.Change(new [] { _profitTarget });
						}
				}
				else if(e.Execution.Name.Contains("Target"))
				{		
						_filled = _filled - e.Quantity;
						DebugMessage(string.Format("OnAccountExecutionUpdate === Filled {0}", _filled), false, false);
						
						if(_filled == 0)
						{
							if(_stopLoss != null && IsActiveOrder(_stopLoss))
							{
								DebugMessage(string.Format("OnAccountExecutionUpdate === Cancel \"{0}\" {1} @ {2} due \"{3}\" execution",
									_stopLoss.Name, _stopLoss.Quantity, _stopLoss.StopPrice, e.Execution.Name), false, false);	
							
								_account.Cancel(new [] { _stopLoss }); 
							}
						}
						// A partial target fill likewise resizes the stop, so it cannot overfill.
						else if(_filled > 0 && _stopLoss != null && IsActiveOrder(_stopLoss) && _stopLoss.Quantity != _filled)
						{
							DebugMessage(string.Format("OnAccountExecutionUpdate === Change \"{0}\" {1} @ {2} to {3} @ {4} due Quantity",
								_stopLoss.Name, _stopLoss.Quantity, _stopLoss.StopPrice, _filled, _stopLoss.StopPrice), false, false);
							
							_stopLoss.QuantityChanged = _filled;
							_account.Change(new [] { _stopLoss });
						}

				}
				else if(e.Execution.Order == _entryOrder)
				{			
					        // Entry fills raise _filled, and the bracket orders below are created
					        // or resized to that total.
					        _filled = _filled + e.Quantity;
				
							if(_executions == null)
								_executions = new List<double>();
							
							// One price is stored per contract, so Average gives a
							// quantity-weighted fill price, e.g. 2 @ 100 then 1 @ 103 stores 100,
							// 100, 103 and averages 101.
							for (int i = 0; i < e.Quantity; i++)							
								_executions.Add(e.Price);
							
							DebugMessage(string.Format("OnAccountExecutionUpdate === Filled {0} @ {1}", _filled, _executions.Average()), false, false);

							
							// Newly created orders are collected here and sent in one Submit call,
							// while resizes go through Change one order at a time.
							var orders = new List<Order>();
							
							if(_stopLoss == null)
							{	
									
								string name = "Stop Loss";
								if(_dir == LONG)
								{
									var price = _stopLossPrice;
									// A long sell stop at or above the bid is moved one tick below
									// the bid, e.g. stop 100.50, bid 100.25, tick 0.25 gives
									// 100.00; a stop of 100.00 stays as it is.
									if(price >= _bid)	price = _bid - _tickSize;
									
									DebugMessage(string.Format("OnAccountExecutionUpdate === Set Long \"{0}\" {1} @ {2}",
									name, _filled, price), false, false);
									
									// A stop-market order is created with limit price 0 and the
									// stop price set, for the whole current _filled quantity.
									_stopLoss = _account.CreateOrder
													(e.Execution.Instrument, 
														OrderAction.Sell, 
														OrderType.StopMarket, 
														TimeInForce.Gtc,
														_filled, 
														0, 
														price,
														Tag,
														name,
														null);
								}
								else
								{
									var price = _stopLossPrice;
									// For a short the buy stop mirrors the long case: at or below
									// the ask it is placed one tick above the ask.
									if(price <= _ask) price = _ask + _tickSize;
									
									DebugMessage(string.Format("OnAccountExecutionUpdate === Set Short \"{0}\" {1} @ {2}",
									name, _filled, price), false, false);
									
									_stopLoss = _account.CreateOrder
													(e.Execution.Instrument, 
														OrderAction.BuyToCover, 
														OrderType.StopMarket, 
														TimeInForce.Gtc,
														_filled, 
														0, 
														price,
														Tag,
														name,
														null);										
								}
								
								orders.Add(_stopLoss);
							}
							else
							{							
								// On later entry fills an existing stop is resized only while it
								// is active and its quantity differs from a positive _filled.
								if(IsActiveOrder(_stopLoss) && _stopLoss.Quantity != _filled)
								{
									if(_filled > 0)
									{
										DebugMessage(string.Format("OnAccountExecutionUpdate === Change \"{0}\" {1} @ {2} to {3} @ {4} due Quantity",
											_stopLoss.Name, _stopLoss.Quantity, _stopLoss.StopPrice, _filled, _stopLoss.StopPrice), false, false); 
	
										_stopLoss.QuantityChanged = _filled;
					  				   _account.Change(new [] { _stopLoss });
									}
								}
							}
							
							if(_profitTarget == null)
							{	
								string name = "Profit Target";
								if(_dir == LONG)
								{ 
									// Long
									var price = _profitTargetPrice;
									// A long target at or below the ask is moved one tick above
									// the ask, so the sell limit is placed above the ask.
									if(price <= _ask) price = _ask + _tickSize;
									
									DebugMessage(string.Format("OnAccountExecutionUpdate === Set Long \"{0}\" {1} @ {2}",
									name, _filled, price), false, false);
									
									// A limit order is created with the limit price set and stop
									// price 0.
									_profitTarget = _account.CreateOrder
													(e.Execution.Instrument, 
														OrderAction.Sell, 
														OrderType.Limit, 
														TimeInForce.Gtc, 
														_filled,
														price, 
														0,
														Tag,
														name,
														null);										
								}
								else
								{	
									var price = _profitTargetPrice;
									// For a short target the mirror rule applies: at or above the
									// bid it moves one tick below the bid.
									if(price >= _bid) price = _bid - _tickSize;
									
									DebugMessage(string.Format("OnAccountExecutionUpdate === Set Short \"{0}\" {1} @ {2}",
									name, _filled, price), false, false);
									
									_profitTarget = _account.CreateOrder
													(e.Execution.Instrument, 
														OrderAction.BuyToCover, 
														OrderType.Limit, 
														TimeInForce.Gtc, 
														_filled,
														price, 
														0,
														Tag,
														name,
														null);

								}

								orders.Add(_profitTarget);
							}
							else
							{
								// The same resize rule as for the stop applies here: active,
								// quantity different, and _filled above zero.
								if(IsActiveOrder(_profitTarget) && _profitTarget.Quantity != _filled)
								{
									if(_filled > 0)
									{
										DebugMessage(string.Format("OnAccountExecutionUpdate === Change \"{0}\" {1} @ {2} to {3} @ {4} due Quantity",
											_profitTarget.Name, _profitTarget.Quantity, _profitTarget.LimitPrice, _filled, _profitTarget.LimitPrice), false, false); 
			
										_profitTarget.QuantityChanged = _filled;
					  				   _account.Change(new [] { _profitTarget });
			
									}
								}
							}
							
							// Only orders created in this call are submitted; on later entry fills
							// the list stays empty and nothing is submitted.
							if(orders.Count > 0)
								_account.Submit(orders.ToArray());
				}
				else
				{
					// Executions of orders with an empty name that matched none of the branches
					// above still adjust _filled: they add when their side matches _position's
					// market position and subtract otherwise.
					if(e.Execution.Order.Name == "")
					{
						if(_position.MarketPosition == e.Execution.MarketPosition)
						{
							_filled = _filled + e.Quantity; 
						}
						else
							_filled = _filled - e.Quantity;
						
							DebugMessage(string.Format("OnAccountExecutionUpdate === \"{0}\" Filled {1}", e.Execution.Name, _filled), false, false);
					}					
				}
            }            
			catch (Exception ex)
            {        
				// The exception is logged with both flags set, and the handler returns normally.
				DebugMessage(string.Format("OnAccountExecutionUpdate === Exception: {0}", ex), true, true);
            }
        }
    }
}

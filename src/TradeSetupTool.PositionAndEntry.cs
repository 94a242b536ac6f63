/*
 * Tracks the account's open position on the tool's instrument and submits the entry order for the
 * drawn setup. OnAccountPositionUpdate keeps _position current, and SubmitEntry picks a limit,
 * stop or market order by where the entry level sits against the current bid and ask. SubmitEntry
 * needs an account, a nonzero calculated quantity, nonzero bid and ask, and the tool unlocked;
 * otherwise it returns without submitting anything.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
#endregion

namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio
{
    public partial class TradeSetupTool : DrawingTool
    {
        protected void OnAccountPositionUpdate(object sender, PositionEventArgs e)
        {
            if (_account == null)
                return;

            // Events for any other instrument are ignored, so _position only ever reflects this
            // tool's instrument.
            if (e.Position.Instrument != _instrument)
                return;

            // A flat position is stored as null, so a non-null _position always means an open long
            // or short position here.
            if (e.MarketPosition == MarketPosition.Flat)
            {
                DebugMessage($"OnPositionUpdate === {e.Position}", false, false);
                _position = null;
                return;
            }

            DebugMessage($"OnPositionUpdate === {e.Position}", false, false);
            _position = e.Position;
        }

        private void SubmitEntry()
        {
            try
            {
                if (_account == null)
                {
                    // The account is set up lazily on first use; the second null check covers the
                    // case where InitAccount finds no account.
                    InitAccount();
                }

                if (_account == null)
                {
                    DebugMessage($"SubmitEntry === Account not found", true, true);
                    return;
                }

                if (_positionCalculatedQty == 0)
                {
                    DebugMessage($"SubmitEntry === Calculated Quantity is 0", true, true);
                    return;
                }

                // A zero quote means no market data has arrived yet, so the order type can't be
                // chosen; this returns without logging.
                if (_ask == 0d || _bid == 0d)
                    return;

                if (IsLocked)
                    return;

                // The fill count is reset before a new entry order is created.
                _filled = 0;

                if (_dir == LONG)
                {
                    string entryName = "Long Entry #" + _shortId;

                    // An entry level below the bid gets a buy limit, above the ask a buy stop, and
                    // inside the spread a market order. With bid 100.00 and ask 100.25, an entry
                    // of 99.50 gives a limit, 101.00 gives a stop, and 100.10 gives a market
                    // order.
                    if (_entryLevelPrice < _bid)
                    {
                        DebugMessage($"SubmitEntry === Submit Buy Limit \"{entryName}\" {_positionCalculatedQty} @ {_entryLevelPrice}", false, false);

                        // The entry level goes in the limit price argument with the stop price at
                        // 0, and the order is good till cancelled.
                        _entryOrder = _account.CreateOrder(_instrument, OrderAction.Buy, OrderType.Limit, TimeInForce.Gtc, _positionCalculatedQty, _entryLevelPrice, 0, "", entryName, null);
                        _account.Submit(new Order[] { _entryOrder });
                    }
                    else if (_entryLevelPrice > _ask)
                    {
                        DebugMessage($"SubmitEntry === Submit Buy Stop \"{entryName}\" {_positionCalculatedQty} @ {_entryLevelPrice}", false, false);

                        // For the stop, the entry level goes in the stop price argument and the
                        // limit price stays 0.
                        _entryOrder = _account.CreateOrder(_instrument, OrderAction.Buy, OrderType.StopMarket, TimeInForce.Gtc, _positionCalculatedQty, 0, _entryLevelPrice, "", entryName, null);
                        _account.Submit(new Order[] { _entryOrder });
                    }
                    else
                    {
                        // The logged _last price is for information only; the market order itself
                        // carries no price.
                        DebugMessage($"SubmitEntry === Submit Buy Market \"{entryName}\" {_positionCalculatedQty} @ {_last}", false, false);

                        _entryOrder = _account.CreateOrder(_instrument, OrderAction.Buy, OrderType.Market, TimeInForce.Gtc, _positionCalculatedQty, 0, 0, "", entryName, null);
                        _account.Submit(new Order[] { _entryOrder });
                    }
                }
                else if (_dir == SHORT)
                {
                    string entryName = "Short Entry #" + _shortId;

                    // This mirrors the long side: an entry above the ask gets a sell limit, below
                    // the bid a sell stop, and inside the spread a market order.
                    if (_entryLevelPrice > _ask)
                    {
                        DebugMessage($"SubmitEntry === Submit Sell Limit \"{entryName}\" {_positionCalculatedQty} @ {_entryLevelPrice}", false, false);

                        _entryOrder = _account.CreateOrder(_instrument, OrderAction.SellShort, OrderType.Limit, TimeInForce.Gtc, _positionCalculatedQty, _entryLevelPrice, 0, "", entryName, null);
                        _account.Submit(new Order[] { _entryOrder });
                    }
                    else if (_entryLevelPrice < _bid)
                    {
                        DebugMessage($"SubmitEntry === Submit Sell Stop \"{entryName}\" {_positionCalculatedQty} @ {_entryLevelPrice}", false, false);

                        _entryOrder = _account.CreateOrder(_instrument, OrderAction.SellShort, OrderType.StopMarket, TimeInForce.Gtc, _positionCalculatedQty, 0, _entryLevelPrice, "", entryName, null);
                        _account.Submit(new Order[] { _entryOrder });
                    }
                    else
                    {
                        DebugMessage($"SubmitEntry === Submit Sell Market \"{entryName}\" {_positionCalculatedQty} @ {_last}", false, false);

                        _entryOrder = _account.CreateOrder(_instrument, OrderAction.SellShort, OrderType.Market, TimeInForce.Gtc, _positionCalculatedQty, 0, 0, "", entryName, null);
                        _account.Submit(new Order[] { _entryOrder });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged instead of rethrown, so a failed submit doesn't propagate to
                // the caller.
                DebugMessage($"SubmitEntry === Exception: {ex}", true, true);
            }
        }
    }
}

// Stands in for NinjaTrader 8's NinjaTrader.Cbi (accounts, orders, instruments), which only NinjaTrader
// itself has: just the members that TradeSetupTool calls. Fills and position changes come from the host's
// broker connection, which this stand-in does not have, so nothing here raises the account's events.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NinjaTrader.Cbi
{
    public enum MarketPosition { Long, Short, Flat }
    public enum OrderAction { Buy, Sell, SellShort, BuyToCover }
    public enum OrderType { Limit, StopMarket, Market }
    public enum TimeInForce { Gtc }
    public enum OrderState { Initialized, Accepted, Working, Cancelled }
    public enum LogLevel { Warning, Error }

    public class MasterInstrument
    {
        public double TickSize { get; set; }
        public double PointValue { get; set; }

        // The decimals of the tick size, e.g. 2 for 0.25, so prices show and compare as the exchange quotes them.
        private int Decimals
        {
            get
            {
                var text = TickSize.ToString(CultureInfo.InvariantCulture);
                var dot = text.IndexOf('.');
                return dot < 0 ? 0 : text.Length - dot - 1;
            }
        }

        public double RoundToTickSize(double price)
        {
            return Math.Round(Math.Round(price / TickSize) * TickSize, Decimals);
        }

        public string FormatPrice(double price)
        {
            return price.ToString("F" + Decimals, CultureInfo.InvariantCulture);
        }
    }

    public class Instrument
    {
        public MasterInstrument MasterInstrument { get; set; }
    }

    public class Order
    {
        public Instrument Instrument { get; set; }
        public OrderAction OrderAction { get; set; }
        public OrderType OrderType { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public string Oco { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public int QuantityChanged { get; set; }
        public double LimitPrice { get; set; }
        public double StopPrice { get; set; }
        public OrderState OrderState { get; set; }
    }

    public class Execution
    {
        public Account Account { get; set; }
        public Instrument Instrument { get; set; }
        public Order Order { get; set; }
        public string Name { get; set; }
        public MarketPosition MarketPosition { get; set; }
    }

    public class ExecutionEventArgs : EventArgs
    {
        public Execution Execution { get; set; }
        public string ExecutionId { get; set; }
        public MarketPosition MarketPosition { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
    }

    public class Position
    {
        public Instrument Instrument { get; set; }
        public MarketPosition MarketPosition { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public Position Position { get; set; }
        public MarketPosition MarketPosition { get; set; }
    }

    public class Account
    {
#pragma warning disable 67 // raised by the host's broker connection
        public event EventHandler<ExecutionEventArgs> ExecutionUpdate;
        public event EventHandler<PositionEventArgs> PositionUpdate;
#pragma warning restore 67

        public List<Position> Positions { get; } = new List<Position>();

        public Order CreateOrder(Instrument instrument, OrderAction action, OrderType orderType, TimeInForce timeInForce, int quantity, double limitPrice, double stopPrice, string oco, string name, object customOrder)
        {
            return new Order
            {
                Instrument = instrument, OrderAction = action, OrderType = orderType, TimeInForce = timeInForce,
                Quantity = quantity, QuantityChanged = quantity, LimitPrice = limitPrice, StopPrice = stopPrice,
                Oco = oco, Name = name, OrderState = OrderState.Initialized
            };
        }

        /// <summary>
        /// This stub sets each order to Working at once; NinjaTrader sends the orders to the broker
        /// connection, and their state changes arrive later as order updates.
        /// </summary>
        public void Submit(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                order.OrderState = OrderState.Working;
        }

        /// <summary>
        /// This stub only copies QuantityChanged into Quantity and sends nothing; NinjaTrader
        /// passes the change request to the broker connection.
        /// </summary>
        public void Change(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                order.Quantity = order.QuantityChanged;
        }

        /// <summary>
        /// This stub marks each order Cancelled at once; NinjaTrader sends the cancel request to
        /// the broker, and Cancelled arrives later as an order update.
        /// </summary>
        public void Cancel(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                order.OrderState = OrderState.Cancelled;
        }
    }

    public class CommissionItem
    {
        public double PerUnit { get; set; }
    }

    public class Commission
    {
        public static List<Commission> All { get; } = new List<Commission>();

        public Dictionary<MasterInstrument, CommissionItem> ByMasterInstrument { get; } = new Dictionary<MasterInstrument, CommissionItem>();
    }

    public class Connection
    {
        // Set while NinjaTrader replays recorded data; null otherwise.
        public static Connection PlaybackConnection { get; set; }

        public DateTime Now { get; set; }
    }
}

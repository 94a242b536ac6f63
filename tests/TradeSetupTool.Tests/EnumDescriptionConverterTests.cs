/*
 * Checks the converter that the settings grid uses for the quantity-mode enum: each value shows as
 * its description, the offered standard values are exactly those descriptions in this order, and
 * parsing accepts a description or a bare enum name but rejects other text.
 */
using System;
using System.Linq;
using NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio;
using Xunit;

namespace TradeSetupToolTests
{
    // The settings grid shows, offers and parses the tool's enums through EnumDescriptionConverter.
    public class EnumDescriptionConverterTests
    {
        private static readonly TradeSetupTool.EnumDescriptionConverter QuantityMode = new TradeSetupTool.EnumDescriptionConverter(typeof(TradeSetupTool.QUANTITY_MODE));

        [Fact]
        public void QuantityModeShowsOffersAndParsesItsDescriptions()
        {
            Assert.Equal("Risk Based", QuantityMode.ConvertToString(TradeSetupTool.QUANTITY_MODE.RiskBased));
            Assert.Equal(new[] { "Fixed Contracts", "Risk Based" }, QuantityMode.GetStandardValues().Cast<string>());
            Assert.Equal(TradeSetupTool.QUANTITY_MODE.RiskBased, QuantityMode.ConvertFromString("Risk Based"));
        }

        [Fact]
        public void NamesParseAndShowWithoutDescriptionsAndOtherTextThrows()
        {
            Assert.Equal(TradeSetupTool.QUANTITY_MODE.FixedContracts, QuantityMode.ConvertFromString("FixedContracts"));
            var textAnchor = new TradeSetupTool.EnumDescriptionConverter(typeof(TradeSetupTool.TEXT_ANCHOR));
            // A value with no description shows as its plain enum name, here Bottom.
            Assert.Equal("Bottom", textAnchor.ConvertToString(TradeSetupTool.TEXT_ANCHOR.Bottom));
            // Fixed is only a prefix of a description, so it matches neither a name nor a
            // description and throws rather than matching partly.
            Assert.Throws<ArgumentException>(() => QuantityMode.ConvertFromString("Fixed"));
        }
    }
}

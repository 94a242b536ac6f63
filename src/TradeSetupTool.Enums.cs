/*
 * Defines the option enums for the trade setup drawing tool and a type converter that lets
 * property grids show and accept each enum's Description text instead of its member name.
 * ConvertTo maps a value to its text, ConvertFrom maps chosen text back to a value, and
 * GetStandardValues fills the dropdown.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;

using NinjaTrader.Cbi;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using SharpDX;
using SharpDX.Direct2D1;
#endregion

namespace NinjaTrader.NinjaScript.DrawingTools.ixvivik_studio
{
	public partial class TradeSetupTool : DrawingTool
	{
		public enum TEXT_VISIBILITY
		{
			[Description("Always")]
			AlwaysVisible = 0,
			[Description("When Selected")]
			WhenSelected = 1,
			
		}
		/// <summary>
		/// No Description attributes here, so the converter shows member names such as "Top".
		/// </summary>
		public enum TEXT_ANCHOR
		{
			Top = 0,
			Center = 1,
			Bottom = 2
			
		}
		public enum TEXT_ALIGNMENT
		{
			Left = 0,
			Center = 1,
			Right = 2
			
		}
		/// <summary>
		/// Implicit values: FixedContracts is 0 and RiskBased is 1.
		/// </summary>
		public enum QUANTITY_MODE
		{
			[Description("Fixed Contracts")] FixedContracts,
			[Description("Risk Based")] RiskBased
		}
		public partial class EnumDescriptionConverter : EnumConverter
		{
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
			{
				return destType == typeof(string);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
			{
				// Display text is matched first; for example, "Risk Based" returns RiskBased. The
				// value__ backing field carries no attribute, so it is skipped.
				foreach (System.Reflection.FieldInfo field in enumType.GetFields())
				{
					DescriptionAttribute attribute = (DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
					if (attribute != null && (string)value == attribute.Description)
						return Enum.Parse(enumType, field.Name);
				}
				// Falls back to member names such as "RiskBased"; Enum.Parse throws
				// ArgumentException when neither form matches.
				return Enum.Parse(enumType, (string)value);
			}

			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
			{
				// Get the description attribute for the enum value
				System.Reflection.FieldInfo fi = enumType.GetField(value.ToString());
				DescriptionAttribute attribute = (DescriptionAttribute)System.Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
				// Members without a Description show their name.
				return attribute != null ? attribute.Description : value.ToString();
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				List<string> descriptions = new List<string>();

				// Iterate through all enum values and add their descriptions to the dropdown list
				foreach (object value in Enum.GetValues(enumType))
				{
					System.Reflection.FieldInfo fi = enumType.GetField(value.ToString());
					DescriptionAttribute attribute = (DescriptionAttribute)System.Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

					if (attribute != null)
						descriptions.Add(attribute.Description);
					else
						descriptions.Add(value.ToString());
				}

				// The list follows Enum.GetValues order, which is sorted by underlying value.
				return new StandardValuesCollection(descriptions);
			}
		}
	}
}

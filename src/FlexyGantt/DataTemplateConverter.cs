/*
 * Binding converter that replaces a null value with a new empty DataTemplate and passes any other
 * value through unchanged; converting back is not supported.
 */
namespace MelleRa.Windows.Controls.FlexyGantt
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using System.Windows;

	internal class DataTemplateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return new DataTemplate();//convert null to empty data template.
			}
			else
			{
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

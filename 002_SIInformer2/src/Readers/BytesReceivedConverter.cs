/*
 * Turns a long byte count into kilobyte text with one decimal place for WPF bindings; conversion
 * works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SIInformer2.Readers
{
	/// <summary>
	/// Конвертер байт
	/// </summary>
	[ValueConversion(typeof(long), typeof(string))]
	public class BytesReceivedConverter : IValueConverter
	{
		#region IValueConverter implementation
		
		/// <summary>
		/// Преобразование
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is long)) {
				return null;
			} else {
				// Example: 1536 gives 1.5, shown with the binding culture's separators; any value
				// that is not a long gives null.
				return ((long)value / 1024.0).ToString("N1", culture);
			}
		}

		/// <summary>
		/// Отмена преобразования
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throwing means the binding using this converter must not push values back.
			throw new NotSupportedException();
		}
		
		#endregion
	}
}

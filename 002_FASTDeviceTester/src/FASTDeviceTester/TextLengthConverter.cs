/*
 * Turns a number into a pixel width fitting its digits in 8.25-point Arial, plus 4; null gives 20,
 * and ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using System.Drawing;
using System.Windows.Forms;
namespace FASTDeviceTester
{
	public class TextLengthConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return 20;
			double dLog = System.Convert.ToDouble(value);
			string strNumbers = "";
			// Counts digits of the value times 100: 5 gives 500, Log10 about 2.7, truncated to 2,
			// plus 1, so three zeros.
			int numberOfLogs = (int)Math.Log10(dLog * 100) + 1;
			for (int i = 0; i < numberOfLogs; i++)
			{
				strNumbers += "0";
			}
			Font font = new Font("Arial", 8.25F, FontStyle.Regular);
			return TextRenderer.MeasureText(strNumbers, font).Width + 4;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}

/*
 * Maps integer codes for the default way of opening an article to labels and back: 0 is PAGE, 1
 * WINDOW, 2 ALTERNATIVE. GetValues supplies the codes to offer, Convert turns one code or such an
 * array into labels, and ConvertBack turns one label into its code.
 */
using System;
using System.Windows.Data;

namespace SIInformer2.Utils
{
  /// <summary>Конвертер статей по умолчанию</summary>
  public class DefaultReaderConverter : IValueConverter
  {
    #region Const

    const string ALTERNATIVE = "Другая читалка (Ctrl+F3)";
    const string PAGE =        "Страница в интернете (Ctrl+F1)";
    const string WINDOW =      "Встроенная читалка (Ctrl+F2)";

    #endregion

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is int[])
      {
        var buff = (int[])value;
        var array = new string[buff.Length];
        var index = 0;
        foreach (var item in buff)
        {
          array[index] = Parse(item);
          index++;
        }
        return array;
      }
      // A single value must unbox as int.
      return Parse((int) value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      switch ((string) value)
      {
        case PAGE: return 0;
        case WINDOW: return 1;
        case ALTERNATIVE: return 2;
        // Unlike Convert, an unknown label throws here.
        default: throw new ArgumentOutOfRangeException();
      }
    }

    #endregion

    private static string Parse(int value)
    {
      // Codes outside 0 to 2 fall back to the PAGE label, so Convert does not throw on them, but
      // converting that label back gives 0, not the original code.
      string result = PAGE;
      switch (value)
      {
        case 0:
          result = PAGE;
          break;
        case 1:
          result = WINDOW;
          break;
        case 2:
          result = ALTERNATIVE;
          break;
      }
      return result;
    }

    public int[] GetValues()
    {
      // The choices come in this order, WINDOW first, then PAGE, then ALTERNATIVE, not sorted by
      // code.
      return new[]
      {
        1, 0, 2
      };
    }
  }
}

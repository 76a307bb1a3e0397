/*
 * Converts sync intervals in minutes to labels of the form "N минут" and parses such labels back
 * to ints. GetValues offers the fixed choices 10 to 60, and Convert maps one int or an array of
 * them.
 */
using System;
using System.Windows.Data;

namespace SIInformer2.Utils
{
  public class IntervalOfSyncConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is int [])
      {
        var buff = (int[]) value;
        var array = new string[buff.Length];
        var index = 0;
        foreach (var item in buff)
        {
          array[index] = Parse(item);
          index ++;
        }
        return array; 
      }
      return Parse((int) value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var nums = "";
      int i;
      // Collect the leading digits and stop at the first non-digit, e.g. "30 минут" gives "30" and
      // "минут" as the rest.
      for (i = 0; i < ((string)value).Length; i++)
      {
        if (!Char.IsDigit((string) value, i))
        {
          break;
        }
        nums += ((string) value)[i];
      }

      // Removing exactly the digit count leaves the unit text, which is checked against the
      // accepted words below.
      var intervalType = ((string)value).Remove(0, nums.Length).Trim();

      int num;

      // The number is returned as read; an unknown unit, no digits or an int overflow give 1.
      return ((intervalType == "" || intervalType == "минут" || intervalType == "час" || intervalType == "часа" || intervalType == "часов") && int.TryParse(nums, out num)) ? num : 1;
    }

    #endregion

    public static string Parse(int value)
    {
      // Every number gets the same word, e.g. 45 gives "45 минут".
      return value + " минут";
    }

    public int[] GetValues()
    {
      return new[]
               {
                 10, 20, 30, 45, 60
               };
    }
  }
}

/*
 * Converts update intervals in hours, held as longs, to labels whose Russian noun form depends on
 * the number, and parses them back. Zero stands for never and maps to the Never label in both
 * directions; GetValues offers fixed choices from 0 to 24.
 */
using System;
using System.Windows.Data;

namespace SIInformer2.Utils
{
  // Реализуем интерфейс IValueConverter в виде класса
  public class IntervalOfUpdateConverter : IValueConverter
  {
    #region Const

    const string Never = "Никогда";

    #endregion

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is long[])
      {
        var buff = (long[]) value;
        var array = new string[buff.Length];
        var index = 0;
        foreach (var item in buff)
        {
          array[index] = Parse(item);
          index ++;
        }
        return array; 
      }
      return Parse((long) value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Never is checked first because it has no digits and would otherwise fall to the default of
      // 1.
      if ((string) value == Never)
      {
        return 0;
      }

      var nums = "";
      int i;
      for (i = 0; i < ((string) value).Length; i++)
      {
        if (!Char.IsDigit((string)value, i))
        {
          break;
        }
        nums += ((string) value)[i];
      }

      // The text after the leading digits must be empty or an hour word; otherwise, or if the
      // digits do not form a long, the result is 1. Example: "12 часов" gives 12, "abc" gives 1.
      var intervalType = ((string) value).Remove(0, nums.Length).Trim();

      long num;

      return ((intervalType == "" 
            || intervalType == "час" 
            || intervalType == "часа" 
            || intervalType == "часов") 
          && long.TryParse(nums, out num)) ? num : 1;
    }

    #endregion

    public static string Parse(long value)
    {
      if (value == 0)
      {
        return Never;
      }
      // Numbers ending in 11 to 19 always take "часов", e.g. 12 gives "12 часов", not "12 часа".
      if ((value%100 > 10) && (value%100 < 20))
      {
        return value + " часов";
      }

      // The last digit picks the form: 1 gives "час", 2 to 4 "часа", 0 and 5 to 9 "часов"; e.g. 21
      // gives "21 час", 24 gives "24 часа".
      var last = value%10;

      // A negative value has a negative remainder and is returned as the bare number.
      if (last > 9 || last < 0) return value.ToString();

      switch (last)
      {
        case 0:
          return value + " часов";
        case 1:
          return value + " час";
        case 2:
        case 3:
        case 4:
          return value + " часа";
        case 5:
        case 6:
        case 7:
        case 8:
        case 9:
          return value + " часов";
      }

      return value.ToString();
    }

    public long[] GetValues()
    {
      return new[]
               {
                 0L, 1L, 2L, 3, 5, 7, 12, 18, 24
               };
    }
  }
}

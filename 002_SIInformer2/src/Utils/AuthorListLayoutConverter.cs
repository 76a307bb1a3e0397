/*
 * Converts AuthorListLayout values to display labels and back for WPF bindings, either one value
 * or a whole array of choices. Parse maps each enum value to the LEFT or RIGHT constant, and
 * ConvertBack matches a label against the same constants, so the two directions agree only while
 * both use them.
 */
using System;
using System.Windows.Data;

namespace SIInformer2.Utils
{
  public class AuthorListLayoutConverter : IValueConverter
  {
    #region Const

    const string LEFT = "Cлева";
    const string RIGHT = "Cправа";

    #endregion

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // An array of layouts becomes a string array of the same length, converted item by item.
      if (value is AuthorListLayout[])
      {
        var buff = (AuthorListLayout[]) value;
        var array = new string[buff.Length];
        var index = 0;
        foreach (var item in buff)
        {
          array[index] = Parse(item);
          index ++;
        }
        return array; 
      }
      // Any other value must unbox as an AuthorListLayout, or the cast fails.
      return Parse((AuthorListLayout) value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var buff = (string) value;
      switch (buff)
      {
        case LEFT: return AuthorListLayout.Left;
        case RIGHT: return AuthorListLayout.Right;
        // Only the exact LEFT or RIGHT text is accepted; any other string throws.
        default: throw new ArgumentOutOfRangeException();
      }
    }

    #endregion
    static string Parse(AuthorListLayout authorListLayout)
    {
      switch (authorListLayout)
      {
        case AuthorListLayout.Left: return LEFT;
        case AuthorListLayout.Right: return RIGHT;
        // Enum values other than Left and Right have no label and throw.
        default: throw new ArgumentOutOfRangeException();
      }
    }

  }
}

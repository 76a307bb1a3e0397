/*
 * Value converters that turn model data into display values for bindings. Warning lists become
 * tooltip text or a count, change flags and sizes become Russian text, and a small postfix
 * calculator derives a number from several bound values. Text is built with the Fmt extension.
 * Conversion is one-way only: every ConvertBack throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Logic;
using StickyWindows;

namespace SIInformer2.Utils
{
    public class WarningConverters : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a List<AuthorWarning>; null fails at warnings.Count.
            List<AuthorWarning> warnings = (List<AuthorWarning>) value;

            // ConverterParameter picks the output: "ToolTip" builds multi-line text with a count
            // header, one line per warning and a closing hint, "Count" returns the list length as
            // an int, and anything else throws ArgumentException.
            switch ((string) parameter)
            {
                case "ToolTip":
                    var header = "Предупреждений: {0}{1}".Fmt(warnings.Count, Environment.NewLine);
                    // Example: two warnings, a missing parser X and an unreachable page, give the
                    // header with 2, then "- Парсер X не найден" and "- Страница автора
                    // недоступна", each ending in a newline.
                    foreach (AuthorWarning authorWarning in warnings)
                    {
                        switch (authorWarning.Type)
                        {
                            case AuthorWarningType.PluginNotFound:
                                header += "- Парсер {0} не найден{1}".Fmt(authorWarning.Warning, Environment.NewLine);
                                break;
                            case AuthorWarningType.ParserNotWork:
                                header += "- Парсер {0} не дал результатов{1}".Fmt(authorWarning.Warning, Environment.NewLine);
                                break;
                            case AuthorWarningType.NotParserType:
                                header += "- Ни один из доступных парсеров не дал результатов{0}".Fmt(Environment.NewLine);
                                break;
                            case AuthorWarningType.MultipleParserType:
                                header += "- Подходят несколько парсеров - {0}{1}".Fmt(authorWarning.Warning, Environment.NewLine);
                                break;
                            case AuthorWarningType.UnknownStatus:
                                header += "- Страница автора недоступна{0}".Fmt( Environment.NewLine);
                                break;
                            default:
                                // A warning type without a case above throws, so each new
                                // AuthorWarningType needs its own case here.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    return header + "Клик по иконке очистит список предупреждений.";
                case "Count":
                    return warnings.Count;
                default:
                    throw new ArgumentException("parameter");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class IsNewFlagsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IsNewFlags isNew = (IsNewFlags)value;
            // The enum names from ToString are translated in place; when the value combines
            // several named flags, ToString joins them with ", " and each name is replaced
            // separately.
            string s = isNew.ToString();
            s = s.Replace("NewText", "новый текст");
            s = s.Replace("Description", "описание");
            // SectionName must be replaced before Name, otherwise it would turn into
            // "Sectionназвание".
            s = s.Replace("SectionName", "имя секции");
            s = s.Replace("Name", "название");
            s = s.Replace("Size", "размер");
            s = s.Replace("Genres", "жанр");
            s = s.Replace("CommentCount", "комментарии");
            
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class SizePrevSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Expects values[0] as the size (int?), values[1] as the previous size (int?, null
                // means no delta) and values[2] as a bool that turns the delta on. Example: 120
                // and 100 with true give "120 (+20)"; 120 and 130 give "120 (-10)", the minus
                // coming from the number itself.
                var size = (int?)values[0];
                if (size == null)
                {
                    throw new ArgumentNullException("values", "size");
                }
                var prevSize = (int?)values[1];
                var showDelta = (bool)values[2];
                int delta = 0;
                if (prevSize != null)
                {
                    delta = size.Value - prevSize.Value;
                }

                // With the delta off, or a delta of zero, only the bare size is shown.
                if (!showDelta || delta == 0)
                {
                    return "{0}".Fmt(size);
                }
                return delta > 0 ? "{0} (+{1})".Fmt(size, delta) : "{0} ({1})".Fmt(size, delta);
            }
            catch (Exception)
            {
                // Any failure, such as a null size, too few values or an unset binding value
                // failing the cast, yields the text "exception" instead of throwing into the
                // binding.
                return "exception";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class MathConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // ConverterParameter is a postfix (reverse Polish) expression whose tokens are
            // separated by spaces.
            string[] args = ((string)parameter).Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < args.Length; i++)
            {
                string s = args[i];
                // A token binding[N] (prefix checked case-insensitively) is replaced by the text
                // of values[N]: "binding[1]" loses its 8-character prefix, the closing bracket is
                // trimmed, leaving index 1.
                if (s.StartsWith("binding[", true, CultureInfo.InvariantCulture) && s.Substring(s.Length - 1) == "]")
                {
                    s = s.Remove(0, 8);
                    s = s.Trim(new[] {'[', ']'});
                    int index = int.Parse(s);
                    args[i] = values[index].ToString();
                }
            }

            // Example: "binding[0] binding[1] - 2 /" with values 300 and 100 pushes 300 and 100,
            // "-" leaves 200, then 2 is pushed and "/" leaves 100.
            var stack = new Stack<double>();

            foreach (string arg in args)
            {
                switch (arg)
                {
                    case "+":
                        {
                            // The right operand is popped first, so "a b -" means a - b; too few
                            // operands make Pop throw InvalidOperationException.
                            double value2 = stack.Pop();
                            double value1 = stack.Pop();
                            stack.Push(value1 + value2);
                        }
                        break;
                    case "-":
                        {
                            double value2 = stack.Pop();
                            double value1 = stack.Pop();
                            stack.Push(value1 - value2);
                        }
                        break;
                    case "*":
                        {
                            double value2 = stack.Pop();
                            double value1 = stack.Pop();
                            stack.Push(value1 * value2);
                        }
                        break;
                    case "/":
                        {
                            double value2 = stack.Pop();
                            double value1 = stack.Pop();
                            // Division by zero gives Infinity or NaN here, not an exception.
                            stack.Push(value1 / value2);
                        }
                        break;
                    default:
                        // Every other token, including substituted bound values, must parse as a
                        // double in the current culture, or Parse throws FormatException.
                        stack.Push(double.Parse(arg));
                        break;
                }
            }

            // Exactly one value must remain; leftover operands mean the expression is incomplete.
            if (stack.Count != 1)
            {
                throw new ArgumentException("Неверные параметры MathConverter'а. Недосчитался.");
            }

            return stack.Pop();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Bridges WPF bindings to a shared table of named converters and fills that table with app
 * entries. A ConverterParameter holds a converter name and its argument joined by an underscore;
 * FuncConverter looks the name up in the toolkit's Converters and delegates to it, or returns the
 * value unchanged. FuncConverterX.InitConverter, run at startup, lets the toolkit set up its own
 * converters with the given Visibility factories and translator, then adds brush and URI
 * converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using dalnefen.Toolkit14;

namespace wpfcoretest
{
    public class FuncConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// "SelectBrushConverter_Red01-Gray01" splits into name SelectBrushConverter and argument
        /// Red01-Gray01; text after a second underscore is dropped. No underscore or an unknown
        /// name passes the value through. Culture is passed on as null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var key = parameter?.ToString();
            if (!string.IsNullOrEmpty(key) && key.Contains("_"))
            {
                var keys = key.Split('_');
                var converterKey = keys[0];
                if (dalnefen.Toolkit14.FuncConverter.Converters.TryGetValue(converterKey ?? string.Empty, out var converter))
                {
                    return converter.Convert(value, targetType, keys[1], null);
                }
            }
            return value;
        }

        /// <summary>
        /// Same lookup for the reverse direction with language passed through; WPF itself calls the
        /// CultureInfo overload below, which throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            var key = parameter?.ToString();
            if (!string.IsNullOrEmpty(key) && key.Contains("_"))
            {
                var keys = key.Split('_');
                var converterKey = keys[0];
                if (dalnefen.Toolkit14.FuncConverter.Converters.TryGetValue(converterKey ?? string.Empty, out var converter))
                {
                    return converter.ConvertBack(value, targetType, keys[1], language);
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class FuncConverterX
    {
        public static void InitConverter(Func<object> visibilityCollapsed,
            Func<object> visibilityVisible)
        {
            dalnefen.Toolkit14.FuncConverterX.InitConverter(
                visibilityCollapsed,
                visibilityVisible,
                (c) => c.Translate());

            // TryAdd leaves an existing entry in place, so converters registered earlier under
            // these names are kept and a second call adds nothing.
            dalnefen.Toolkit14.FuncConverter.Converters.TryAdd("BoolAcceptConverter",
             new SimpleConverter((v, p) =>
             {
                 // true gives a transparent brush, false dark red, anything that is not a bool
                 // null.
                 if (v is bool value)
                 {
                     if (value)
                     {
                         return new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                     }
                     return new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
                 }
                 return null;
             }));

            dalnefen.Toolkit14.FuncConverter.Converters.TryAdd("NullConverter",
             new SimpleConverter((v, p) =>
             {
                 return null;
             }));

            dalnefen.Toolkit14.FuncConverter.Converters.TryAdd("SelectBrushConverter",
             new SimpleConverter((v, p) =>
             {
                 // The argument holds two color names split by '-': the first is used for true,
                 // the last for false, e.g. Red01-Gray01 with false gives ARGB 255,66,66,66. The
                 // is var patterns always match; an unlisted name or a non-bool value yields null.
                 if (v is bool isSelected &&
                     p is string keys
                     && keys.Split('-') is var keyItems
                     && (isSelected ? keyItems.FirstOrDefault() : keyItems.LastOrDefault()) is var bC)
                 {

                     if (bC == "Red01")
                     {
                         return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 134, 27, 45));
                     }
                     else if(bC=="Gray01")
                     {
                         return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 66, 66, 66));
                     }
                     else if (bC == "Green01")
                     {
                         return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 138, 226, 138));
                     }
                     else if (bC == "Blue01")
                     {
                         return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 122, 138));
                     }
                 }


                 return null;
             }));

            dalnefen.Toolkit14.FuncConverter.Converters.TryAdd("StringImageToUriConverter",
             new SimpleConverter((v, p) =>
             {
                 var str = v?.ToString();
                 // Only absolute URIs come back; relative text, empty text and null give null.
                 return Uri.TryCreate(str, UriKind.Absolute, out var u) ? u : null;
             }));
        }
    }
}

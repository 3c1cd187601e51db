/*
 * Binding converters that turn bools, purchase lists, nulls and strings into bools for
 * Xamarin.Forms. ListToBoolConverter and StringToBoolConverter read ConverterParameter as an
 * integer string, where "1" keeps the plain result and any other number inverts it.
 */
using System;
using DalneNia.Models;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace DalneNia.ValueConverters
{
    public class BoolNegatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both directions negate, so a two-way binding round-trips; a null or non-bool value
            // throws on the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    public class ListToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return !GetBool(parameter);
            }
            // With "1", a non-empty list gives true and an empty or null list false; "0" flips
            // both. A null or non-numeric parameter makes int.Parse throw.
            return ((List<ProductPurchase>)value).Count > 0 ? GetBool(parameter) : !GetBool(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        private bool GetBool(object para)
        {
            return int.Parse((string)para) == 1;
        }
    }
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
    }

    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return !GetBool(parameter);
            }
            // Example: "abc" with "1" gives true, "" with "1" gives false, and "abc" with "0"
            // gives false.
            return ((string)value).Length > 0 == GetBool(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value == null) == GetBool(parameter);
        }

        private bool GetBool(object para)
        {
            // Unlike ListToBoolConverter, a missing parameter counts as "1" instead of throwing.
            if (para == null)
            {
                return true;
            }
            return int.Parse((string)para) == 1;
        }
    }
}

/*
 * Converts a bound value to Visibility using a small syntax in the string ConverterParameter. The
 * keyword "hidden" chooses Hidden over Collapsed, "!" negates the test, "null" tests for null, ";"
 * gives a list of accepted values, and a "[]" prefix starts a number comparison. Anything else is
 * a plain string match. The value is lowercased before matching, but the parameter is not, so
 * parameter text must be lowercase to match.
 */
namespace RenvoVel.Helpers.Converters {
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Linq;
    
    public class ParamToVisibilityConverter : IValueConverter {
        public object Convert(
            object value, 
            Type targetType, 
            object parameter,
            System.Globalization.CultureInfo culture) {
            string val = value == null ? null : value.ToString().ToLower();
            string param = (string)parameter;

            bool? condition;
            // The markers are stripped before matching so they never take part in the comparison.
            // A "!" anywhere in the parameter negates the result.
            bool haveHidden = param.Contains("hidden");
            param = param.Replace("hidden", "");

            bool isNot = param.Contains("!");
            param = param.Replace("!", "");

            // For example, parameter "!a;b" with value "B": val is "b", the list {"a","b"}
            // contains it, so the test is true. Negation makes it false, and the result is
            // Collapsed.
            if (param == "null") condition = value == null;
            else if (param.Contains(";")) condition = param.Split(';').Contains(val);
            else if (param.StartsWith("[]")) condition = Equality(param, val);
            else condition = val == param;

            condition = isNot ? !condition : condition;

            return condition == true ? Visibility.Visible : haveHidden ? Visibility.Hidden : Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The parameter's digits are joined into a single number, so a minus sign is dropped. For
        /// example, "[]ge10" with value "12" tests 12 &gt;= 10 and gives true. A value that does
        /// not parse, or a parameter with no digits, lands in the catch and returns false. So does
        /// any operator other than lt, le, gt or ge.
        /// </summary>
        private bool Equality(string paramStr,string valStr) {
                var res = false;
            try {
                var val = int.Parse(valStr);
                var prm = int.Parse(new string(paramStr.Where(char.IsDigit).ToArray()));

                if (paramStr.Contains("lt")) res = val < prm;
                else if (paramStr.Contains("le")) res = val <= prm;
                else if (paramStr.Contains("gt")) res = val > prm;
                else if (paramStr.Contains("ge")) res = val >= prm;
            } catch {
              
            }
            return res;
        }
    }
}

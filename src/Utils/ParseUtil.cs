/*
 * Helpers that turn user-entered strings into numbers, dates or display text, check email and
 * phone input, pad or cut decimal strings, and find the largest or smallest value in nullable
 * double collections. Every parse uses the current culture's TryParse methods, so bad input gives
 * null, a default or an empty string instead of an exception.
 */
using System;
using System.Collections.ObjectModel;

namespace Torrivan.Utils
{
    public static class ParseUtil
    {
        /// <summary>
        /// Gives null when the text is not a number in the current culture.
        /// </summary>
        public static double? TryParseDouble(string text)
        {
            double? result = null;
            if (double.TryParse(text, out double value))
            {
                result = value;
            }
            return result;
        }

        public static float? TryParseFloat(string text)
        {
            float? result = null;
            if (float.TryParse(text, out float value))
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// Unlike the nullable overload below, a failed parse returns the caller's defaultValue.
        /// </summary>
        public static int TryParseInt(string text, int defaultValue)
        {
            if (int.TryParse(text, out int value))
            {
                return value;
            }
            return defaultValue;
        }

        public static int? TryParseInt(string text)
        {
            int? result = null;
            if (int.TryParse(text, out int value))
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// A parsable date such as 1990-04-05 gives 1990年, and an unparsable value gives an empty
        /// string, as in the month and day versions below.
        /// </summary>
        public static string TryParseBirthYear(string birth)
        {
            if (DateTime.TryParse(birth, out DateTime date))
            {
                return date.Year.ToString() + "年";
            }
            return "";
        }

        public static string TryParseBirthMonth(string birth)
        {
            if (DateTime.TryParse(birth, out DateTime date))
            {
                return date.Month.ToString() + "月";
            }
            return "";
        }

        public static string TryParseBirthDay(string birth)
        {
            if (DateTime.TryParse(birth, out DateTime date))
            {
                return date.Day.ToString() + "日";
            }
            return "";
        }

        public static DateTime? TryParseDate(string text)
        {
            if (DateTime.TryParse(text, out DateTime date))
            {
                return date;
            }
            return null;
        }

        public static bool ValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || email.Length > 50)
            {
                return false;
            }
            // The local part is a run of word characters and the listed symbols, and the domain is
            // letter, digit and hyphen labels, where a single label with no dot also matches.
            var emailPattern = new System.Text.RegularExpressions.Regex(@"^[\w!#$%&'*+-/=?^_`{|}~.]+@[a-zA-Z0-9-]+(\.([a-zA-Z0-9-]+){1,})*$");
            return emailPattern.IsMatch(email);
        }

        public static bool ValidTel(string tel)
        {
            if (string.IsNullOrEmpty(tel) || tel.Length > 50)
            {
                return false;
            }
            // Accepts 10 to 15 digits or hyphens in any order, for example 03-1234-5678, which is
            // 12 characters.
            var telPattern = new System.Text.RegularExpressions.Regex(@"^[0-9-]{10,15}$");
            return telPattern.IsMatch(tel);
        }

        /// <summary>
        /// Sets the number of decimal places by padding with zeros or cutting, never rounding: with
        /// digit 2, 12 becomes 12.00, 12.3 becomes 12.30 and 12.345 becomes 12.34, and with digit
        /// 0, 12.9 becomes 12. Input is returned as is when digit is negative or the text is not
        /// numeric.
        /// </summary>
        public static string FormatNumericString(string input, int digit)
        {
            if (digit < 0)
            {
                return input;
            }
            if (ParseUtil.TryParseDouble(input) == null)
            {
                return input;
            }

            if (digit == 0)
            {
                int index = input.IndexOf('.');
                if (index != -1)
                {
                    return input.Substring(0, index);
                }
            }
            else
            {
                int index = input.IndexOf('.');
                if (index == -1)
                {
                    return input + "." + new string('0', digit);
                }
                else
                {
                    if (digit == (input.Length - index - 1))
                    {
                        return input;
                    }
                    else if (digit > (input.Length - index - 1))
                    {
                        int zeroNum = digit - (input.Length - index - 1);
                        return input + new string('0', zeroNum);
                    }
                    else
                    {
                        // Cuts the extra decimals: 12.345 with digit 2 has 3 decimals, so one
                        // character is removed, leaving length 5.
                        return input.Substring(0, input.Length - (((input.Length - index - 1)) - digit));
                    }
                }
            }
            return input;
        }

        /// <summary>
        /// Nulls are skipped and max starts at 0, so an empty collection or one with only negative
        /// values returns 0.
        /// </summary>
        public static double GetMaxFromCollection(Collection<double?> input)
        {
            double max = 0;
            foreach (var d in input)
            {
                if (d != null && d.Value > max)
                {
                    max = d.Value;
                }
            }
            return max;
        }

        public static double GetMinFromCollection(Collection<double?> input)
        {
            double min = double.MaxValue;
            foreach (var d in input)
            {
                if (d != null && d.Value < min)
                {
                    min = d.Value;
                }
            }
            // If min is still the starting value, no non-null value was found, so an empty or
            // all-null collection returns 0.
            if (min == double.MaxValue)
            {
                min = 0;
            }
            return min;
        }

        public static string ToReceiveEmailFlag(bool receiveEmail)
        {
            //受信しない：0,受信する：1
            if (!receiveEmail)
            {
                return "0";
            }
            return "1";
        }
    }
}

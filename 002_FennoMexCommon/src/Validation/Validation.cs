using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FennoMex.Common.Validation
{
    /// <summary>
    /// Format rules for e-mail addresses, passwords and South African identity numbers.
    /// </summary>
    public static class Validation
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// A local part, an '@' and a domain with a dot; an empty value passes only when allowEmpty.
        /// </summary>
        public static bool IsEmail(string email, bool allowEmpty = false)
        {
            if (String.IsNullOrEmpty(email))
                return allowEmpty;

            return EmailPattern.IsMatch(email.Trim());
        }

        /// <summary>
        /// 8 to 20 characters with an upper-case and a lower-case letter, a digit and one of @#$%!.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            return !String.IsNullOrEmpty(password) && password.Length >= 8 && password.Length <= 20
                && password.Any(Char.IsUpper) && password.Any(Char.IsLower) && password.Any(Char.IsDigit)
                && password.Any(c => "@#$%!".IndexOf(c) >= 0);
        }

        /// <summary>
        /// 13 digits, a YYMMDD birth date that exists and a Luhn check digit.
        /// </summary>
        public static bool IsIdNumberZA(string idNumber)
        {
            if (String.IsNullOrEmpty(idNumber) || idNumber.Length != 13 || !idNumber.All(Char.IsDigit))
                return false;

            if (!DateTime.TryParseExact(idNumber.Substring(0, 6), "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return false;

            int sum = 0;
            for (int i = 0; i < 13; i++)
            {
                int digit = idNumber[12 - i] - '0';
                if (i % 2 == 1)
                {
                    digit *= 2;
                    if (digit > 9)
                        digit -= 9;
                }
                sum += digit;
            }
            return sum % 10 == 0;
        }
    }
}

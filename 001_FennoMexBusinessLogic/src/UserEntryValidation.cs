/*
 * Checks user-entered registration, personal and password data and reports the first problem found
 * as a message. Each method clears msg, runs its checks in a fixed order and returns at the first
 * failure, so an empty msg afterwards means every check passed. The entry validators also build
 * the full mobile number into their MobileNumber ref parameter.
 */
using System;
using System.Linq;

namespace FennoMex.BusinessLogic
{
    public static class UserEntryValidation
    {
        /// <summary>
        /// The checks run in this order: first name empty, last name empty, forbidden characters in
        /// the first and then the last name, email, then mobile number. MobileNumber is only
        /// written once the email check passes, so after an earlier failure it keeps the caller's
        /// value.
        /// </summary>
        public static void ValidateRegisterInfo(ref string msg,ref string MobileNumber, string countryCode, string firstName,
            string LastName, string email, string mobileNumber)
        {
            try
            {
                msg = string.Empty;
                // Splitting on '|' yields 18 single-character tokens (/ * + ! @ $ % ^ & ( ) = , \
                // : ; ~ `); the pipe itself is the separator and is not among them.
                string InvalidCharacters = "/|*|+|!|@|$|%|^|&|(|)|=|,|\\|:|;|~|`";

                string[] CharacterList = InvalidCharacters.Split('|');

                // The empty checks come before the character loops, which call Contains and would
                // throw on null; a name made only of spaces passes both.
                if (String.IsNullOrEmpty(firstName))
                {
                    msg = "Please enter a valid First Name";

                    return;
                }
                if (String.IsNullOrEmpty(LastName))
                {
                    msg = "Please enter a valid Last Name";

                    return;
                }

                foreach (string character in CharacterList)
                {
                    if (firstName.Contains(character))
                    {
                        msg = "Please enter a valid First Name";

                        return;
                    }
                }

                foreach (string character in CharacterList)
                {
                    if (LastName.Contains(character))
                    {
                        msg = "Please enter a valid Last Name";

                        return;
                    }
                }

                // A null or empty email fails here without calling IsEmail; the format rules
                // belong to Common.Validation.Validation.IsEmail.
                if (String.IsNullOrEmpty(email) || !Common.Validation.Validation.IsEmail(email))
                {
                    msg = "Please enter a valid Email Address";

                    return;
                }

                // This is written even if the length check below fails; with countryCode "+1" and
                // "123456789", MobileNumber becomes "+1123456789".
                MobileNumber = countryCode + mobileNumber;

                // Only the local part is measured, not the country code: 8 characters fail, 9 or
                // more pass, and digits are not checked.
                if (String.IsNullOrEmpty(mobileNumber) || mobileNumber.Length < 9)
                {
                    msg = "Please enter a valid Mobile Number";

                    return;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same steps as ValidateRegisterInfo, preceded by an emptiness check on the ID number,
        /// whose content is not examined; countryCode comes after email here.
        /// </summary>
        public static void ValidatePersonalInfo(ref string msg, ref string MobileNumber, string idNumber, string firstName,
            string LastName, string email, string countryCode, string mobileNumber)
        {
            try
            {
                msg = string.Empty;
                string InvalidCharacters = "/|*|+|!|@|$|%|^|&|(|)|=|,|\\|:|;|~|`";

                string[] CharacterList = InvalidCharacters.Split('|');

                if (String.IsNullOrEmpty(idNumber))
                {
                    msg = "Please enter a valid ID Number";

                    return;
                }
                if (String.IsNullOrEmpty(firstName))
                {
                    msg = "Please enter a valid First Name";

                    return;
                }
                if (String.IsNullOrEmpty(LastName))
                {
                    msg = "Please enter a valid Last Name";

                    return;
                }

                foreach (string character in CharacterList)
                {
                    if (firstName.Contains(character))
                    {
                        msg = "Please enter a valid First Name";

                        return;
                    }
                }

                foreach (string character in CharacterList)
                {
                    if (LastName.Contains(character))
                    {
                        msg = "Please enter a valid Last Name";

                        return;
                    }
                }

                if (String.IsNullOrEmpty(email) || !Common.Validation.Validation.IsEmail(email))
                {
                    msg = "Please enter a valid Email Address";

                    return;
                }

                MobileNumber = countryCode + mobileNumber;
                if (String.IsNullOrEmpty(mobileNumber) || mobileNumber.Length < 9)
                {
                    msg = "Please enter a valid Mobile Number";

                    return;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The checks run in this order: empty, the word "password" in any case, the application
        /// name, day names, month names, then IsValidPassword.
        /// </summary>
        public static void ValidatePassword(ref string msg, string password)
        {
            try
            {
                msg = string.Empty;
                string applicationName = string.Empty;

                if (String.IsNullOrEmpty(password))
                {
                    msg = "Password field can not be empty";
                    return;
                }
                if (password.ToLower() == "password")
                {
                    msg = "Password must not be 'password'";
                    return;
                }

                // The empty catch means that if CurrentUser, its Officer or ClientName cannot be
                // read, the application-name check is skipped rather than failing validation.
                try
                {
                    applicationName = Shared.CurrentUser.Officer.ClientName;

                    if (!String.IsNullOrEmpty(applicationName))
                    {
                        if (password.ToLower().ToString().Contains(applicationName.ToLower()))
                        {
                            msg = "Please do not use the name of the application as the password";
                            return;
                        }
                    }
                }
                catch (Exception) { }
                               
                // Eight steps from tomorrow cover all seven weekday names, one of them twice; the
                // names come from "dddd" in the current culture.
                DateTime day = DateTime.Now;
                for (int x = 0; x < 8; x++)
                {
                    day = day.AddDays(1);
                    if (password.ToLower().ToString().Contains(day.ToString("dddd").ToLower()))
                    {
                        msg = "Please do not use the name of a day in the week as a password";
                        return;
                    }
                }
                // Twelve one-month steps visit every month name. Because the test matches
                // substrings, in an English culture "may" also rejects "Maybe#99x".
                DateTime month = DateTime.Now;
                for (int x = 0; x < 12; x++)
                {
                    month = month.AddMonths(1);
                    if (password.ToLower().ToString().Contains(month.ToString("MMMM").ToLower()))
                    {
                        msg = "Please do not use the name of a month as a password";
                        return;
                    }
                }

                
                // The rules in the message are only text; IsValidPassword decides the outcome, and
                // as the last check it needs no return.
                if (!Common.Validation.Validation.IsValidPassword(password))
                {
                    msg = "Please enter a valid password" + Environment.NewLine + "Password must have at least 8 to 20 characters"
                        + Environment.NewLine + "Must contain at least one uppercase character" + Environment.NewLine + "Must contain at least one lowercase character" + Environment.NewLine +
                        "Must contain a digit between 0 - 9" + Environment.NewLine + "Must contain one of the following special characters (@#$%!)";

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

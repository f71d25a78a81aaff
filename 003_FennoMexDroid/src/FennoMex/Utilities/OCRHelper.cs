/*
 * Fills name and identity-number text fields from a stored OCR result, with one method for each
 * document layout. Each method deserializes the shared OCRResponse.JsonContent into a dynamic tree
 * and walks Regions, then Lines, then Words in order. Exact label words act as markers, and the
 * word or words after a marker are written into the matching EditText. The JSON must be stored
 * before any method is called. Failures are reported to App Center rather than thrown.
 */
using Android.Widget;
using static FennoMex.BusinessLogic.Shared;
using FennoMex.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;

namespace FennoMex.Utilities
{
    public static class OCRHelper
    {
        /// <summary>
        /// Each label word arms a flag. The next word that is not one of the three labels is copied
        /// into each armed field, and those flags are cleared. Flags carry across line and region
        /// boundaries, so a label that ends one line takes the first word of the next. Two labels
        /// in a row arm two flags, and the same following word then fills both fields. A later
        /// repeat of a label overwrites the earlier value.
        /// </summary>
        public static void IdCardExtraction(EditText firstName, EditText lastName, EditText IdNumber)
        {
            try
            {
                // A missing Regions, Lines or Words collection, or null content, throws and ends
                // in the catch block. Fields filled before that point keep their values.
                dynamic textTest = JsonConvert.DeserializeObject(OCRResponse.JsonContent);
                bool firstNameFound = false, LastNameFound = false, IdNumberFound = false;
                foreach (var regions in textTest["Regions"])
                {
                    foreach (var lines in regions["Lines"])
                    {
                        foreach (var words in lines["Words"])
                        {
                            // Matching is exact and case-sensitive, so a label read with other
                            // casing or punctuation counts as an ordinary word.
                            if (Convert.ToString(words["Text"]) == "Names:")
                            {
                                firstNameFound = true;
                            }
                            else if (Convert.ToString(words["Text"]) == "Surname:")
                            {
                                LastNameFound = true;
                            }
                            else if (Convert.ToString(words["Text"]) == "Number:")
                            {
                                IdNumberFound = true;
                            }
                            else
                            {
                                if (firstNameFound)
                                {
                                    firstNameFound = false;
                                    firstName.Text = Convert.ToString(words["Text"]);
                                }
                                if (LastNameFound)
                                {
                                    LastNameFound = false;
                                    lastName.Text = Convert.ToString(words["Text"]);
                                }
                                if (IdNumberFound)
                                {
                                    IdNumberFound = false;
                                    IdNumber.Text = Convert.ToString(words["Text"]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the environment and a method name are attached to the report, not any
                // extracted text.
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    {"Environment: ",  AppConstants.Environment},
                    {"Method name: ", "OCRHelper: IdCardExtraction" },
                };
                Crashes.TrackError(ex, properties);
            }
        }
        /// <summary>
        /// Uses the same marker scheme with different labels. Here the number after "No." may span
        /// several words on one line.
        /// </summary>
        public static void IdBookExtraction(EditText firstName, EditText lastName, EditText IdNumber)
        {
            try
            {
                dynamic textTest = JsonConvert.DeserializeObject(OCRResponse.JsonContent);
                bool firstNameFound = false, LastNameFound = false, IdNumberFound = false;
                foreach (var regions in textTest["Regions"])
                {
                    foreach (var lines in regions["Lines"])
                    {
                        // A fresh builder for each line keeps number fragments from different
                        // lines apart.
                        System.Text.StringBuilder IdNumberCombine = new System.Text.StringBuilder();
                        foreach (var words in lines["Words"])
                        {
                            // The flag named for the first name is armed by SURNAME and fills
                            // lastName below. FORENAMES works the other way round, so each label
                            // ends up in its matching field.
                            if (Convert.ToString(words["Text"]) == "SURNAME")
                            {
                                firstNameFound = true;
                            }
                            else if (Convert.ToString(words["Text"]) == "FORENAMES")
                            {
                                LastNameFound = true;
                            }
                            else if (Convert.ToString(words["Text"]) == "No.")
                            {
                                IdNumberFound = true;
                            }
                            else
                            {
                                if (firstNameFound)
                                {
                                    firstNameFound = false;
                                    lastName.Text = Convert.ToString(words["Text"]);
                                }
                                if (LastNameFound)
                                {
                                    LastNameFound = false;
                                    firstName.Text = Convert.ToString(words["Text"]);
                                }
                                if (IdNumberFound)
                                {
                                    // Unlike the name flags, this flag is not cleared here. Every
                                    // later non-label word on the same line is appended with no
                                    // separator, so "No. 12 34 56" gives "123456". The field is
                                    // rewritten after each word.
                                    IdNumberCombine.Append(Convert.ToString(words["Text"]));

                                    IdNumber.Text = IdNumberCombine.ToString();
                                }
                            }
                        }
                        // Clearing at the end of each line stops the number from running on. A
                        // "No." that is the last word of its line therefore captures nothing,
                        // while the name flags still carry over.
                        IdNumberFound = false;
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    {"Environment: ",  AppConstants.Environment},
                    {"Method name: ", "OCRHelper: IdBookExtraction" },
                };
                // The error is not rethrown, so callers only see fields left unchanged or partly
                // filled.
                Crashes.TrackError(ex, properties);
            }
        }
        /// <summary>
        /// Uses the same single-word marker scheme, keyed on the labels Prénoms, Nom and
        /// d'identité. Only the one word right after d'identité is kept as the number.
        /// </summary>
        public static void ZAFPassportExtraction(EditText firstName, EditText lastName, EditText IdNumber)
        {
            try
            {
                dynamic textTest = JsonConvert.DeserializeObject(OCRResponse.JsonContent);
                bool firstNameFound = false, LastNameFound = false, IdNumberFound = false;
                foreach (var regions in textTest["Regions"])
                {
                    foreach (var lines in regions["Lines"])
                    {
                        foreach (var words in lines["Words"])
                        {
                            if (Convert.ToString(words["Text"]) == "Prénoms")
                            {
                                firstNameFound = true;
                            }
                            else if (Convert.ToString(words["Text"]) == "Nom")
                            {
                                LastNameFound = true;
                            }
                            else if (Convert.ToString(words["Text"]) == "d'identité")
                            {
                                IdNumberFound = true;
                            }
                            else
                            {
                                if (firstNameFound)
                                {
                                    firstNameFound = false;
                                    firstName.Text = Convert.ToString(words["Text"]);
                                }
                                if (LastNameFound)
                                {
                                    LastNameFound = false;
                                    lastName.Text = Convert.ToString(words["Text"]);
                                }
                                if (IdNumberFound)
                                {
                                    IdNumberFound = false;
                                    IdNumber.Text = Convert.ToString(words["Text"]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string> {
                    {"Environment: ",  AppConstants.Environment},
                    {"Method name: ", "OCRHelper: IdCardExtraction" },
                };
                Crashes.TrackError(ex, properties);
            }
        }
    }
}

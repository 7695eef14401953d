/*
 * Expands time and date tokens in label text into clock values, after translating the label's
 * TimeFormat and DateFormat tokens into .NET format strings. ConvTimeToStr and ConvDateToStr
 * format the current moment directly. ConvDateTimeToStr scans text for quoted TT and TD tokens
 * with optional minute or day offsets, then either inserts formatted values or, when the current
 * moment is not wanted, writes the format text instead. Every path reads PrintJob.gQLabel, which
 * must be set before any call.
 */
using System;
using System.Text.RegularExpressions;

namespace FenmeRen
{
    class MyTimeDate
    {
        private bool IsNumeric(string strInput)
        {
            // Applied to one character at a time below, where it matches only a digit; a lone "."
            // fails because the pattern needs a leading digit.
            Regex reg1 = new Regex(@"^\d+(\.)?\d*$");
            return reg1.IsMatch(strInput);
        }

        private static string GetTimeFormaat()
        {
            // Maps single-letter tokens to .NET specifiers, so "h:m:s" becomes "HH:mm:ss"; the
            // replacements run in order on the already-changed string.
            string sTimeFormaat = PrintJob.gQLabel.TimeFormat;
            sTimeFormaat = sTimeFormaat.Replace("h", "HH");
            sTimeFormaat = sTimeFormaat.Replace("m", "mm");
            sTimeFormaat = sTimeFormaat.Replace("s", "ss");
            return sTimeFormaat;
        }

        private static string GetDateFormaat()
        {
            // Maps year and month tokens, so "y4-mn" becomes "yyyy-MM"; both "mn" and "me" turn
            // into the month number.
            string sDateFormaat = PrintJob.gQLabel.DateFormat;
            sDateFormaat = sDateFormaat.Replace("y2", "yy");
            sDateFormaat = sDateFormaat.Replace("y4", "yyyy");
            sDateFormaat = sDateFormaat.Replace("mn", "MM");
            sDateFormaat = sDateFormaat.Replace("me", "MM");
            return sDateFormaat;
        }

        internal static string ConvTimeToStr()
        {
            string ConvertString = "";
            try
            {
                // If .NET rejects the translated pattern, the catch returns that pattern text
                // instead of a time.
                ConvertString += DateTime.Now.ToString(GetTimeFormaat());
            }
            catch (Exception)
            {
                ConvertString = GetTimeFormaat();
            }
            return ConvertString;
        }

        internal static string ConvDateToStr()
        {
            string ConvertString = "";
            try
            {
                // Same fallback as the time version: a rejected pattern is returned as text.
                ConvertString += DateTime.Now.ToString(GetDateFormaat());
            }
            catch (Exception)
            {
                ConvertString = GetDateFormaat();
            }
            return ConvertString;
        }

        /// <summary>
        /// Copies strInput character by character, replacing "TT" or "TD" tokens in quotes. Each
        /// token can carry a +N offset in minutes or days. When bShowNowDateTime is false, the
        /// format name is written instead of a value. For example, A"TT+15"B becomes A, then the
        /// time 15 minutes from now, then B; when the flag is false, it becomes A, then TimeFormat
        /// followed by "+15", then B.
        /// </summary>
        private string ConvDateTimeToStr(string strInput, bool bShowNowDateTime)
        {
            string ConvertString = "";
            try
            {
                for (int j = 0; j < strInput.Length; j++)
                {
                    // The j + 3 guard makes sure the character after the prefix exists before it
                    // is read.
                    if ((j + 3 < strInput.Length) && (strInput.Substring(j, 3) == "\"TT"))
                    {
                        if (strInput.Substring(j + 3, 1) == "\"")
                        {
                            if (bShowNowDateTime == true)
                                ConvertString += DateTime.Now.ToString(GetTimeFormaat());
                            else
                                ConvertString += PrintJob.gQLabel.TimeFormat;
                            // Moving j onto the closing quote lets the loop's own j++ step past
                            // it, so the quote is dropped from the output.
                            j += 3;
                        }
                        else if (strInput.Substring(j + 3, 1) == "+")
                        {
                            // Counts the digits after the "+", stopping at the first non-digit or
                            // at the end of the string.
                            int NumberCount = 0;
                            for (int k = j + 4; k < strInput.Length; k++)
                            {
                                if (IsNumeric(strInput.Substring(k, 1)) == false)
                                    break;
                                NumberCount++;
                            }
                            // An offset applies only if there is at least one digit and a closing
                            // quote follows directly; otherwise the token is copied as written.
                            if ((NumberCount != 0) && (j + 4 + NumberCount) < strInput.Length && strInput.Substring(j + 4 + NumberCount, 1) == "\"")
                            {
                                string sTmp = strInput.Substring(j + 4, NumberCount);
                                // A digit run too large for int makes int.Parse throw, and the
                                // catch then returns the whole input unchanged.
                                int MinutesFromNow = int.Parse(sTmp);
                                if (bShowNowDateTime == true)
                                    ConvertString += DateTime.Now.AddMinutes(MinutesFromNow).ToString(GetTimeFormaat());
                                else
                                    ConvertString += PrintJob.gQLabel.TimeFormat + "+" + sTmp;
                                j += (4 + NumberCount);
                            }
                            else
                            {
                                // Copies the token verbatim, up to and including the character
                                // after the digits; if that runs past the end, as with a trailing
                                // "TT+5, Substring throws and the whole input comes back
                                // unchanged.
                                ConvertString += strInput.Substring(j, NumberCount + 5);
                                j += (4 + NumberCount);
                            }
                        }
                        else
                        {
                            // Any other character after the prefix copies the four characters as
                            // they stand.
                            ConvertString += strInput.Substring(j, 4);
                            j += 3;
                        }
                    }
                    else if ((j + 3 < strInput.Length) && (strInput.Substring(j, 3) == "\"TD"))
                    {
                        if (strInput.Substring(j + 3, 1) == "\"")
                        {
                            if (bShowNowDateTime == true)
                                ConvertString += DateTime.Now.ToString(GetDateFormaat());
                            else
                                ConvertString += PrintJob.gQLabel.DateFormat;
                            j += 3;
                        }
                        else if (strInput.Substring(j + 3, 1) == "+")
                        {
                            int NumberCount = 0;
                            for (int k = j + 4; k < strInput.Length; k++)
                            {
                                if (IsNumeric(strInput.Substring(k, 1)) == false)
                                    break;
                                NumberCount++;
                            }
                            // A day offset is cut to two digits, so with "TD+123" the character
                            // after the second digit is "3" rather than a quote, and the token is
                            // copied verbatim.
                            if (NumberCount > 2)
                                NumberCount = 2;
                            if ((NumberCount != 0) && (j + 4 + NumberCount) < strInput.Length && strInput.Substring(j + 4 + NumberCount, 1) == "\"")
                            {
                                string sTmp = strInput.Substring(j + 4, NumberCount);
                                int DaysFromNow = int.Parse(sTmp);
                                if (bShowNowDateTime == true)
                                    ConvertString += DateTime.Now.AddDays(DaysFromNow).ToString(GetDateFormaat());
                                else
                                    ConvertString += PrintJob.gQLabel.DateFormat + "+" + sTmp;
                                j += 4 + NumberCount;
                            }
                            else
                            {
                                ConvertString += strInput.Substring(j, NumberCount + 5);
                                j += (4 + NumberCount);
                            }
                        }
                        else
                        {
                            ConvertString += strInput.Substring(j, 4);
                            j += 3;
                        }
                    }
                    else
                        ConvertString += strInput.Substring(j, 1);
                }
            }
            catch (Exception)
            {
                // Any failure inside the scan discards the partial result and returns the input
                // untouched.
                ConvertString = strInput;
            }
            return ConvertString;
        }
    }
}

using System;

namespace Zalnonex.Platform.Extensions {
    /// <summary>
    /// Provides renamed common .NET helper methods that allow unique
    /// code to run across platforms.
    /// </summary>
    public static class DoubleExtensions {

        /// <summary>
        /// Rounds up or down a floating point number to the provided
        /// decimal places.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Floating point number to round.
        /// </param>
        /// 
        /// <param name="numberOfDecimalPlaces">
        /// Number of decimal places to round to.
        /// </param>
        /// 
        /// <returns>
        /// Rounded floating point number.
        /// </returns>
        public static double Round(this double instance, int numberOfDecimalPlaces) {
            // must fix floating point errors up and down to be consistent & accurate when rounding
            instance = instance.FixFloatingPointError();
            // Negative places round to a power of ten left of the point. With -3, 1500 becomes
            // 1.5, then 2 (away from zero), then 2000. The value has already been through
            // FixFloatingPointError, so rounding sees the cleaned tail.
            if (numberOfDecimalPlaces < 0) {
                // rounding up below a single unit ie: rounding 123456 with -3 digits we need to round to nearest 1000
                // so the powers of 10 = to negative numberOfDecimalPlaces = (-3) = 10^(3)
                int magnitude = (int)System.Math.Pow(10.0f, -numberOfDecimalPlaces);
                // now divide the number by the reverse of the number of decimal places required (if divide by 1000 numbers round to 123.456 to round to 123)
                // then round result and multiple back by the decimal places required eg round 123.456 to 123, then 123 * 1000 = 123000 rounded to nearest 1000
                // MidpointRounding.AwayFromZero allows the rounding of 0.5 to get a regular whole number. ie 2.5 = 3 and not 2
                return (System.Math.Round(instance / magnitude, MidpointRounding.AwayFromZero) * magnitude);
            } else if (numberOfDecimalPlaces == 0) {
                // round a normal whole number
                return (System.Math.Round(instance, 0, MidpointRounding.AwayFromZero));
            } else {
                // round the decimal to the correct decimal places required
                // contrary to popular belief Math.Round and its variations DO NOT round floating point components as part of their rounding errors
                // if you remove the decimal component, it STILL rounds with floating point errors as part of the whole number as well
                // So, we convert it down to a decimal and round and then back up to and return a double which has rounded better than the default
                // c# .net floating point round functions.
                decimal b = (decimal)instance;
                // The double-to-decimal conversion keeps at most 15 significant digits, so 2.675
                // (stored just below 2.675) becomes 2.675m and rounds to 2.68. The cast throws
                // OverflowException for NaN, infinity or magnitudes beyond decimal's range (about
                // 7.9E28). Math.Round on decimal throws ArgumentOutOfRangeException above 28
                // places.
                double c = (double)System.Math.Round(b, numberOfDecimalPlaces, MidpointRounding.AwayFromZero);
                // The decimal result converts back to the nearest double, so 2.68 returns as the
                // double closest to 2.68.
                return c;
            }
        }

        /// <summary>
        /// Rounds a decimal number to the number of decimal places specified (up to 20).
        /// If the number of decimal places is below 0, then the number is still rounded
        /// by the specified negative number of decimal places, but will have no decimal
        /// components at all.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Number to round.
        /// </param>
        /// 
        /// <param name="numberOfDecimalPlaces">
        /// Number of decimal places to round to, up to 20.
        /// </param>
        /// 
        /// <returns>
        /// Rounded decimal number as a string with the specified number of
        /// decimal places.
        /// </returns>
        public static string RoundAndPad(this double instance, int numberOfDecimalPlaces) {
            // Twenty places stays under the 28 that Math.Round on decimal accepts.
            if (numberOfDecimalPlaces > 20) {
                numberOfDecimalPlaces = 20;
            }
            if (numberOfDecimalPlaces <= 0) {
                // Zero or negative places use plain ToString(), with no group separators and no
                // padding: 123456 with -3 gives "123000".
                return (instance.Round(numberOfDecimalPlaces)).ToString();
            } else {
                // "N" formats with the current culture, inserting group separators and padding
                // with zeros: under en-US, 1234.5 with 2 gives "1,234.50". The value is already
                // rounded, so the format only pads here.
                return (instance.Round(numberOfDecimalPlaces)).ToString("N" + numberOfDecimalPlaces.ToString());
            }
        }

        // The round-trip text, in plain digits where it would be in exponent notation (values below 1E-4).
        private static string ToPlainString(double instance) {
            // "R" and the custom format both use the current culture, so callers that split this
            // text on '.' find a decimal part only when that culture's separator is '.'.
            string text = instance.ToString("R");
            // Only a negative exponent is rewritten: 0.00001234 is "1.234E-05" under "R" and plain
            // digits here. A large value such as 1E+20 keeps its exponent text.
            return text.Contains("E-") ? instance.ToString("0." + new string('#', 340)) : text;
        }

        /// <summary>
        /// Truncates a decimal number at the number of decimal places specified
        /// and adds the suffix chosen or defaults to ellipses if no suffix specified.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Number to truncate.
        /// </param>
        /// 
        /// <param name="numberOfDecimalPlaces">
        /// Number of decimal places to preserve.
        /// </param>
        /// 
        /// <param name="suffix">
        /// Suffix to add if decimal component truncated.
        /// </param>
        /// 
        /// <returns>
        /// Truncated number as string.
        /// </returns>
        public static string Truncate(this double instance, int numberOfDecimalPlaces, string suffix = "...") {
            // must fix floating point errors up and down to be consistent & accurate when rounding
            instance = instance.FixFloatingPointError();

            // newNumber holds only the suffix, or stays empty, until the digits are put in front
            // of it at the end.
            string newNumber = "";
            string numBeforeDecimal = "";
            string AllNumAfterDecimal = ""; // decimals after the decimal point, truncated to the user defined decimal position

            // Plain digits are needed for the split; with "R" text, 0.00001234 would split into
            // "1" and "234E-05".
            string text = ToPlainString(instance);
            if (text.Contains(".")) {
                numBeforeDecimal = (text.Split('.'))[0];
                AllNumAfterDecimal = (text.Split('.'))[1];
            } else {
                numBeforeDecimal = text;
                AllNumAfterDecimal = "";
            }

            // Zero or negative places drop every decimal without rounding and without the suffix:
            // 3.99 with 0 gives "3". With positive places the suffix is added only when digits
            // were cut: 3.14159 with 2 gives "3.14...", while 3.1 with 2 gives "3.1", never
            // padded.
            if (numberOfDecimalPlaces <= 0) {
                // default to no decimal space, so if there is an after decimal component, truncate it
                // Decimal is zero now, so go no further, no ellipses or suffix to add here
                AllNumAfterDecimal = "";
            } else if (AllNumAfterDecimal.Length > numberOfDecimalPlaces) {

                //add ellipses if enabled
                newNumber = suffix;

                // if the decimal component is longer than the number of decimal places, truncate it to the user specified number of decimal places
                AllNumAfterDecimal = AllNumAfterDecimal.Substring(0, numberOfDecimalPlaces);
            }

            // if there is a decimal component remaining, display it
            if (AllNumAfterDecimal.Length > 0) {
                // prepend the decimal point before the after decimal numbers remaining
                newNumber = numBeforeDecimal + "." + AllNumAfterDecimal + newNumber;
            } else {
                newNumber = numBeforeDecimal + newNumber;
            }

            return newNumber;
        }

        /// <summary>
        /// Breaks apart a floating point number and removes off floating point errors down to the specified
        /// operational decimal places. Useful to the exact number in the  operation (rounding, calculations, comparators).
        /// Internal floating point components of a number can sometimes cause a number that was entered as
        /// 1.21 into a number that can store multiple floating point errors with 15+ digits, eg: 1.2100000000000000001.
        /// 
        /// When mathematical calculations or comparisons are performed, this floating point number component which has the
        /// rest of the errors will interfere with the true calculation or comparison being performed.
        /// 
        /// If the number of digits in the number for the specified total decimal component for that number is less than that required,
        /// no floating point calculation is performed.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Floating point number to fix floating point errors on.
        /// </param>
        /// 
        /// <returns>
        /// Floating point number.
        /// </returns>
        public static double FixFloatingPointError(this double instance) {
            // get the sign of the number
            double sign = 1;
            // Working on the magnitude keeps '-' out of the digit strings, so the length count and
            // the patterns see only digits. Every return reapplies sign.
            if (instance < 0) {
                sign = -1;
                instance = -instance;
            }

            // exponent notation cannot be split into plain digits, so leave it as it is
            if (instance.ToString("R").Contains("E")) {
                // "R" switches to exponent text below 1E-4 and from 1E15 up; such values come back
                // unchanged apart from the sign.
                return sign * instance;
            }

            // Only values whose whole and decimal digits together exceed 15 are edited; 1.21 (3
            // digits) is parsed back as is. 0.30000000000000004 has 1 + 17 digits, and the first
            // pattern drops the final "4" because a zero sits just before it, giving 0.3. That
            // pattern drops the last one or two digits after any zero. For 1.4499999999999999 the
            // second pattern cuts the last digit, the trailing 9s are stripped to "44", and the
            // increment makes "45", giving 1.45.
            int totalOperationalDecimals = 15;
            // break apart the number into the decimal and whole components for editing
            string numberInWholeNumBeforeDecimal = "";
            string decimalWholeNumJoined = "";
            // get the current floating point number in a readable string format with the decimals included
            // break up the whole and decimal components since we only want to round off the decimal part. grab right before the decimal point, then right after the decimal point
            if (instance.ToString("R").Contains(".")) {
                numberInWholeNumBeforeDecimal = (instance.ToString("R").Split('.'))[0];
                decimalWholeNumJoined = (instance.ToString("R").Split('.'))[1];
            } else {
                // work with a plain whole number, so no floating point operations required ever
                numberInWholeNumBeforeDecimal = instance.ToString("R");
                decimalWholeNumJoined = "";
            }

            // if the whole number plus decimal exceeds the total decimal places that can be handled by the operating framework, check how to fix up or down floating point errors
            if ((numberInWholeNumBeforeDecimal.Length + decimalWholeNumJoined.Length) > totalOperationalDecimals) {
                // 2.4300000000000000004 to 2.43 (remove zeros only if the last two floating point numbers are zeros, don't remove partial decimals
                // also 22.9101000000001 stays the same, since there is a number before and after the 000
                decimalWholeNumJoined = decimalWholeNumJoined.ReplaceRegex(@"(([\d]*)([0]+)([\d]{1,2}))$", @"$2$3", true, false);

                // handle the scenario where 1.4499999999999999 or 2.0199999999999998, 8999.994999999992, etc., which are floating point errors at the end
                if (decimalWholeNumJoined.CharAt(decimalWholeNumJoined.Length - 1) != "0") {
                    // fix the number only if it ends with a nine ("9") or xxxx/xxx.....xxx9, do this only one time not repeatedly.
                    decimalWholeNumJoined = decimalWholeNumJoined.ReplaceRegex(@"(([^9]*)([9]+)([\d]{1,2}))$", @"$2$3", true, false);

                    // if there is a 9 left, round it up
                    if (decimalWholeNumJoined.CharAt(decimalWholeNumJoined.Length - 1) == "9") {
                        // clear out all 9s at the end of the decimal component eg if the number is 0.0000255999999999 it will now be just 0.0000255
                        string numOnlyDecimalComponent = decimalWholeNumJoined;
                        // while there is a decimal left and the last digit is a 9, keep looping
                        while (numOnlyDecimalComponent.Length > 0 && numOnlyDecimalComponent.CharAt(numOnlyDecimalComponent.Length - 1) == "9") {
                            // remove the last value since it's a 9
                            numOnlyDecimalComponent = numOnlyDecimalComponent.Substring(0, numOnlyDecimalComponent.Length - 1);
                        }
                        // make sure if the number isn't zero then do the regex part
                        if (numOnlyDecimalComponent.Length > 0) {
                            // keep any zeros at the start of the decimals and increment the rest (400.0000095999 rounds up to 400.0000096 instead of 401)
                            decimalWholeNumJoined = numOnlyDecimalComponent.ReplaceRegex(@"^([0]*)([\d]+)$", "${1}" + (numOnlyDecimalComponent.ToDouble() + 1).ToString("R"), true, false);
                        } else {
                            // rounds to whole number (999999.999999 rounds up to 1000000)
                            // clear the decimals
                            numberInWholeNumBeforeDecimal = ((double)numberInWholeNumBeforeDecimal.ToDouble() + 1).ToString("R");
                            // When every decimal digit was 9 the carry goes into the whole part:
                            // 0.9999999999999999 leaves "0" incremented to "1" with no decimals.
                            // In the other branch the replacement writes ${1} with braces so the
                            // incremented digits after it are not read as part of the group
                            // number; "0000255" becomes "0000256".
                            decimalWholeNumJoined = "";
                        }
                    }
                }
            }

            // using decimal component
            if (decimalWholeNumJoined.Length > 0) {
                // Either way the sign stripped at the start is reapplied. The fallback returns the
                // input's magnitude, not a partly edited value.
                if (StringExtensions.IsNaN(numberInWholeNumBeforeDecimal + "." + decimalWholeNumJoined)) {
                    // something went wrong, return the original number
                    return sign * instance;
                } else {
                    // reattach all numbers and return the fixed number
                    return sign * (numberInWholeNumBeforeDecimal + "." + decimalWholeNumJoined).ToDouble();
                }

            } else {
                // not using decimal component
                if (StringExtensions.IsNaN(numberInWholeNumBeforeDecimal)) {
                    // something went wrong, return the original number
                    return sign * instance;
                } else {
                    // reattach all numbers and return the fixed number
                    return sign * numberInWholeNumBeforeDecimal.ToDouble();
                }

            }
        }


        /// <summary>
        /// Breaks apart a decimal into its local language counterpart and formats it to
        /// the local language for localization purposes.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Number to localize.
        /// </param>
        /// 
        /// <param name="languageCode">
        /// Two letter language code to localize to such as: en, jp, de.
        /// </param>
        /// 
        /// <param name="showTrailingZeros">
        /// Optional parameter to show 7.20 instead of 7.2 and so on (displays trailing zeros).
        /// </param>
        /// 
        /// <param name="numberOfDecimalPlaces">
        /// Optional number of decimal places to show only when showTrailingZeros is true.
        /// </param>
        /// 
        /// <returns>
        /// Returns number as a string but in the localized format ie: de: 1.234,45654 or ja: 1,234.45465
        /// </returns>
        public static string Localize(this double instance, string languageCode = "en", bool showTrailingZeros = false, int numberOfDecimalPlaces = 0) {

            string numI18N = "";
            string numWholePart = "";
            string numDecimalPart = "";

            // Both characters come from languageCode alone; the current culture does not choose
            // them.
            string decimalChar = DoubleExtensions.GetDecimalCharacter(languageCode);
            string separatorChar = DoubleExtensions.GetSeparatorCharacter(languageCode);

            // SEPERATE THE WHOLE INTO THE DECIMAL COMPONENT AND THE BEFORE-THE-DECIMAL COMPONENT TO
            // WORK WITH INDIVIDUALLY
            string[] numSplit = ToPlainString(instance).Split('.');

            // the number right before the decimal point is: XXXXXXXX in the number XXXXXXXX.YYYYYYYYY
            numWholePart = numSplit[0];

            // if the rest of the decimal part got split up into more than one piece of the
            // whole number, grab it, otherwise the number didn't have any decimal points
            if (numSplit.Length > 1) {
                // the number right after the decimal point is: YYYYYYYYY in the number XXXXXXXX.YYYYYYYYY
                numDecimalPart = numSplit[1];
            }

            // ADD A specific SEPARATOR TO THE NUMBER SPECIFIC TO THE LANGUAGE AS DEFINED above every
            // 3rd number starting from the end of the whole number (the one to the left of decimal point)
            // so if the number is 1234.00, the 1234 part will end up becoming 1,234 for United States.

            string SeparatedWholePart = "";

            // RollingCount includes the digit about to be prepended, so a separator goes in as the
            // 4th digit from the right arrives, and the count restarts at 1.
            int RollingCount = 0;
            // Read only for "ta": while it is 1, the first group of three is still open; after
            // that, groups are two digits.
            int separatorLocation = 1;

            // Walks from the last character to the first, prepending, so grouping starts at the
            // right: 1234567 gives "1,234,567" for en, "1.234.567" for de and "1 234 567" for fr.
            for (int i = numWholePart.Length; i > 0; i--) {

                RollingCount++;



                // Only the exact code "ta" gets this grouping; every other code groups by threes.
                // 10000000 becomes "1,00,00,000": a separator after 3 digits, then after every 2.
                if (languageCode == "ta") {
                    //The Indian numbering system (also known as the Shortened Indian numbering system), especially used by Indians in Indian English, is: 1st separator for the thousands 2nd separator for the lakhs then every two digits for crores. For example ten million in Indian numbering system is 1,00,00,000 (written as "one crore").
                    //Hindi also follows this shortened Indian numbering system.

                    if (separatorLocation == 1) {
                        if (RollingCount > 3 && !StringExtensions.IsNaN(numWholePart.CharAt(i - 1))) {
                            RollingCount = 1;
                            SeparatedWholePart = separatorChar + SeparatedWholePart;
                            separatorLocation++;
                        }
                    } else if (RollingCount > 2 && !StringExtensions.IsNaN(numWholePart.CharAt(i - 1))) {
                        RollingCount = 1;
                        SeparatedWholePart = separatorChar + SeparatedWholePart;
                        separatorLocation++;
                    }
                } else {
                    if (RollingCount > 3 && !StringExtensions.IsNaN(numWholePart.CharAt(i - 1))) {
                        RollingCount = 1;
                        SeparatedWholePart = separatorChar + SeparatedWholePart;
                    }
                }

                SeparatedWholePart = numWholePart.CharAt(i - 1) + SeparatedWholePart;
            }
            numWholePart = SeparatedWholePart;



            // IF THE WHOLE NUMBER PART IS EMPTY PREFIX IT WITH A 0
            if (numWholePart == "") {
                numWholePart = 0.ToString("R");
            }

            // ADD any TRAILING ZEROS if required
            if (showTrailingZeros) {
                // Pads only up to numberOfDecimalPlaces and never shortens: 7.2 with (true, 2)
                // gives "7.20", and 7.25 with (true, 1) stays "7.25". With showTrailingZeros false
                // the count is ignored.
                for (; numDecimalPart.Length < numberOfDecimalPlaces; numDecimalPart += "0") {
                }
            }

            // FINISH up and combinte the entier number together
            if (numDecimalPart != "") {
                // An empty decimal part means no decimal character, so 5 prints without one unless
                // padding added digits.
                numI18N = numWholePart + decimalChar + numDecimalPart;
            } else {
                //no decimal specified, just return the whole number component
                numI18N = numWholePart;
            }

            return numI18N;
        }

        /// <summary>
        /// Returns the language specific decimal characters based on the two letter language
        /// code such as: de, jp, or en. Note that this won't work for codes with only one
        /// region ie de-DE for Germany - so you will have to get the two letter language and
        /// sublanguage to determine the correct language code to use in te method. All regions/sublanguage
        /// have the same default decimal chorus though hopefully
        /// </summary>
        /// 
        /// <param name="languageCode">
        /// Two letter language code such as En.
        /// </param>
        /// 
        /// <returns>
        /// Language specific decimal character such as '.' or ','.
        /// </returns>
        public static string GetDecimalCharacter(string languageCode) {
            return Zalnonex.Platform.Extensions.DoubleExtensions.GetCharacter("decimal", languageCode);
        }

        /// <summary>
        /// Returns the language specific 3rd placement separator character based on the
        /// two letter language code such as: de, jp, or en. Note that this won't work for codes with only one
        /// region ie de-DE for Germany - so you will have to get the two letter language and
        /// sublanguage to determine the correct language code to use in te method. All regions/sublanguage
        /// have the same separator chorus. The third separator is where every 3rd number
        /// ie: 1,345,786.23
        /// </summary>
        /// 
        /// <param name="languageCode">
        /// Two letter language code such as En.
        /// </param>
        /// 
        /// <returns>
        /// Language specific separator character such as ' ' or ','.
        /// </returns>
        private static string GetSeparatorCharacter(string languageCode) {
            return Zalnonex.Platform.Extensions.DoubleExtensions.GetCharacter("separator", languageCode);
        }

        /// <summary>
        /// This is a helper method that should only be used by other extensions
        /// as it is somewhat private, it can return either a decimal character
        /// or separator character based on the language code. Created to remove
        /// code redundancy.
        /// </summary>
        /// 
        /// <param name="type">
        /// Character to return, accepts 'decimal' or 'separator'.
        /// </param>
        /// 
        /// <param name="languageCode">
        /// Language code to use within the selecting Decimal or Separator character type.
        /// </param>
        /// 
        /// <returns>
        /// An Displayable decimal or separator character.
        /// </returns>
        private static string GetCharacter(string type, string languageCode) {
            string decimalChar = ".";
            string separatorChar = ",";

            // Matching is exact and case-sensitive. "DE", "de-DE", "pt" or "jp" fall to the
            // default "." and ",".
            switch (languageCode) {
                case "de": case "esc": case "eso":  case "it":  case "ptbr":  case "ptb":
                    decimalChar = ",";
                    separatorChar = ".";
                    break;
                case "fr": case "frm": case "ru":
                    decimalChar = ",";
                    separatorChar = " ";
                    break;
                case "en": case "es": case "ja": case "ta": case "zhcn":  case "zhh":  case "zhc":  case "zhs":  case "zht":
                    decimalChar = ".";
                    separatorChar = ",";
                    break;
                default:
                    decimalChar = ".";
                    separatorChar = ",";
                    break;
            }

            // An unknown type yields "", which would make Localize join the parts with nothing
            // between them.
            switch (type) {
                case "decimal":
                    return decimalChar;
                case "separator":
                    return separatorChar;
                default:
                    return "";
            }

        }

        /// <summary>
        /// Lame hack method to round numbers since .NET does not expose a good method that actually works that just
        /// automatically rounds numbers.
        /// </summary>
        /// <param name="instance">Number to format.</param>
        /// <param name="decimals">Number of decimal places to show.</param>
        /// <returns>Formatted number as a string.</returns>
        public static string ToFixed(this double instance, int decimals) {
            // "N" rounds and pads to the given places with current-culture group separators:
            // 1234.567 with 2 gives "1,234.57" under en-US.
            return instance.ToString("N" + decimals.ToString());
        }
    }
}

/*
 * Turns an input string or byte array into a list of integer codes, together with a printable
 * display text. One regular expression tokenizes string input: caret escapes become parsed numbers
 * or tag and token constants, and every other character becomes the bytes of
 * CharacterOutputEncoding. Set must run before the indexer and length are used. The check-digit
 * methods reparse InputText, so they depend on an earlier string Set with isUtf8 true. The
 * Contains flags are only ever set to true, so they accumulate across calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvteNix
{
    internal class BarcodeData
    {
        /// <summary>
        /// Token and tag values all exceed 255, so none of them can equal a single encoded
        /// character byte in TheInts.
        /// </summary>
        public const int SpecialCharTokenA = 1001;
        public const int SpecialCharTokenB = 1002;
        public const int SpecialCharTokenC = 1003;
        public const int SpecialCharTokenD = 1004;
        public const int SpecialCharTokenE = 1005;
        public const int EciTag = 2001;
        public const int StructuredAppendTag = 2002;
        public const int ReaderProgrammingTag = 2003;
        public const int Macro05Tag = 2005;
        public const int Macro06Tag = 2006;

        public bool ContainsEci { get; private set; }

        public bool ContainsStructuredAppend { get; private set; }

        public bool ContainsMacroChar { get; private set; }

        public bool ContainsReaderProgrammingChar { get; private set; }

        public List<int> TheInts { get; private set; }

        public List<int> TheIntsWithOptionalCheckDigit { get; private set; }

        public string DisplayText { get; private set; }

        public string InputText { get; private set; }

        public Encoding CharacterOutputEncoding { get; set; } = Encoding.UTF8;

        public BarcodeData()
        {
        }

        /// <summary>
        /// Copies only the code list, display text and input text, so the flags and
        /// TheIntsWithOptionalCheckDigit start unset and CharacterOutputEncoding returns to UTF-8.
        /// other.TheInts must be non-null, or the List constructor throws.
        /// </summary>
        public BarcodeData(BarcodeData other)
        {
            this.TheInts = new List<int>(other.TheInts);
            this.DisplayText = other.DisplayText;
            this.InputText = other.InputText;
        }

        public void Set(string input, bool isUtf8 = true)
        {
            // With isUtf8 false, InputText keeps its previous value, and that value is what the
            // check-digit methods later reparse.
            if (isUtf8) this.InputText = input;
            this.TheInts = this.ReplaceSpecialChars(input);
            this.DisplayText = BarcodeData.GetReadableCharsOnly(this.TheInts);
        }

        /// <summary>
        /// Each byte is stored as its value from 0 to 255 with no caret parsing, and InputText and
        /// the Contains flags are left untouched.
        /// </summary>
        public void Set(byte[] inputBytes)
        {
            if (this.TheInts == null) this.TheInts = new List<int>();
            else this.TheInts.Clear();
            foreach (var i in inputBytes)
            {
                this.TheInts.Add(i);
            }

            this.DisplayText = BarcodeData.GetReadableCharsOnly(this.TheInts);
        }

        public int this[int i]
        {
            get => this.TheInts[i];
        }

        public char GetAtAsChar(int i)
        {
            return (char) this.TheInts[i];
        }

        public int GetAtAsDigit(int i)
        {
            // Subtracts the code of '0', so '7' (55) gives 7, while a non-digit code such as token
            // 1001 gives 953 instead of failing.
            var digit = this.TheInts[i] - 48;
            return digit;
        }

        public int GetLength()
        {
            return this.TheInts.Count;
        }

        /// <summary>
        /// In GS1 mode this rebuilds TheIntsWithOptionalCheckDigit from InputText plus the
        /// checksum, then displays either that list or TheInts depending on containsCheckDigits.
        /// Otherwise it only refreshes DisplayText from TheInts.
        /// </summary>
        public void SetTheIntsWithOptionalCheckDigit(bool GS1, char theChecksum, bool containsCheckDigits)
        {
            if (GS1)
            {
                this.TheIntsWithOptionalCheckDigit = this.ReplaceSpecialChars(this.InputText + theChecksum);
                this.DisplayText = BarcodeData.GetReadableCharsOnly(containsCheckDigits ? this.TheIntsWithOptionalCheckDigit : this.TheInts);
            }
            else
            {
                this.DisplayText = BarcodeData.GetReadableCharsOnly(this.TheInts);
            }
        }

        public void SetTheIntsWithOptionalCheckDigit(bool GS1, string theChecksum, bool containsCheckDigits)
        {
            if (GS1)
            {
                this.TheIntsWithOptionalCheckDigit = this.ReplaceSpecialChars(this.InputText + theChecksum);
                this.DisplayText = BarcodeData.GetReadableCharsOnly(containsCheckDigits ? this.TheIntsWithOptionalCheckDigit : this.TheInts);
            }
            else
            {
                this.DisplayText = BarcodeData.GetReadableCharsOnly(this.TheInts);
            }
        }

        List<int> ReplaceSpecialChars(string input)
        {
            var result = new List<int>();
            // At each position the alternatives are tried left to right, ignoring case: a caret
            // plus 0, 1, 2, 3 or 9 and two digits, ^ECI plus six digits, ^SA plus nine digits,
            // ^FNC1, ^RP, ^M0 or ^M5, two digits in parentheses, and finally any single character.
            var matchCollection = Regex.Matches(input, "(\\^[01239][0-9]{2})|\\^ECI[0-9]{6}|\\^SA[0-9]{9}|\\^FNC1|\\^RP|\\^M[05]|\\([0-9]{2}\\)|.", RegexOptions.IgnoreCase);
            foreach (Match match in matchCollection)
            {
                if (string.IsNullOrEmpty(match.Value)) continue;
                if (match.Value.StartsWith("^ECI", true, CultureInfo.InvariantCulture))
                {
                    // The tag and value are added, and ContainsEci is set, only when the six
                    // characters from index 2 parse as an integer.
                    if (int.TryParse(match.Value.Substring(2, 6), out var eci))
                    {
                        result.Add(BarcodeData.EciTag);
                        result.Add(eci);
                        this.ContainsEci = true;
                    }
                }
                else if (match.Value.StartsWith("^SA", true, CultureInfo.InvariantCulture))
                {
                    // The tag and flag are set unconditionally, and each of the three fixed-offset
                    // substrings is added only if it parses, so fewer than three numbers may
                    // follow the tag.
                    this.ContainsStructuredAppend = true;
                    result.Add(BarcodeData.StructuredAppendTag);
                    if (int.TryParse(match.Value.Substring(2, 2), out var num1))
                    {
                        result.Add(num1);
                    }

                    if (int.TryParse(match.Value.Substring(4, 2), out var num2))
                    {
                        result.Add(num2);
                    }

                    if (int.TryParse(match.Value.Substring(6, 5), out var num3))
                    {
                        result.Add(num3);
                    }
                }
                else if (match.Value.Equals("^M5", StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(BarcodeData.Macro05Tag);
                    this.ContainsMacroChar = true;
                }
                else if (match.Value.Equals("^M0", StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(BarcodeData.Macro06Tag);
                    this.ContainsMacroChar = true;
                }
                else if (match.Value.Equals("^RP", StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(BarcodeData.ReaderProgrammingTag);
                    this.ContainsReaderProgrammingChar = true;
                }
                else
                {
                    this.SpecialCharToInt(result, match.Value);
                }
            }

            return result;
        }

        static string GetReadableCharsOnly(IEnumerable<int> values)
        {
            var builder = new StringBuilder();
            foreach (var value in values)
            {
                // Keeps printable ASCII only, so [65, 1001, 66] yields "AB", and every token, tag
                // or value above 126 is dropped.
                if (value >= 32 && value <= 126) builder.Append((char) value);
            }

            return builder.ToString();
        }

        void SpecialCharToInt(List<int> target, string theValue)
        {
            // A match that does not start with a caret is handled as one character, and only its
            // first character is used.
            if (theValue[0] != '^')
            {
                if (this.CharacterOutputEncoding == null)
                {
                    target.Add(theValue[0]);
                }
                else
                {
                    // With the default UTF-8 encoding, 'A' adds 65 while 'é' adds the two bytes
                    // 195 and 169.
                    var theBytes = this.CharacterOutputEncoding.GetBytes(theValue[0].ToString());
                    foreach (var b in theBytes)
                    {
                        target.Add(b);
                    }
                }

                return;
            }

            var switchExpr = theValue;
            switch (switchExpr)
            {
                case "^FNC1":
                    target.Add(BarcodeData.SpecialCharTokenA);
                    return;
                case "^FNC2":
                    target.Add(BarcodeData.SpecialCharTokenB);
                    return;
                case "^FNC3":
                    target.Add(BarcodeData.SpecialCharTokenC);
                    return;
                case "^FNC4":
                    target.Add(BarcodeData.SpecialCharTokenD);
                    return;
            }

            int number;
            switch (switchExpr)
            {
                case "^^":
                    target.Add('^');
                    break;
                default:
                    // A caret plus three digits yields their value, so "^029" adds 29, and
                    // anything shorter or non-numeric adds -1.
                    if (theValue.Length >= 4 && int.TryParse(theValue.Substring(1, 3), out number))
                    {
                        target.Add(number);
                    }
                    else
                    {
                        target.Add(-1);
                    }

                    break;
            }
        }
    }
}

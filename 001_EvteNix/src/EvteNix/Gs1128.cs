/*
 * Turns GS1 element strings into Code 128 input strings and into formatted human-readable text.
 * Input is split into AI/value pairs either by a regular expression for parenthesised AIs or by
 * scanning characters and taking AI lengths from Gs1AppIdentifiers. AddCheckDigits then checks
 * every pair, recomputes Mod10 check digits and enforces lengths, returning null on any failure.
 * ConvertToCode128InputString joins the pairs behind a leading "^FNC1" marker. The EncodeText
 * overloads pass that string through BarcodeData and fill a '?' mask that GetFormatNew builds or
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvteNix
{
    class Gs1128
    {
        /// <summary>
        /// Converts string input with parenthesis to encoded Code128 input string
        /// </summary>
        /// <param name="i">String input</param>
        public static string GetAsCode128InputString(string i)
        {
            // Null or empty input short-circuits here, before any parsing.
            if (string.IsNullOrEmpty(i))
                return "";
            // When AddCheckDigits rejects the input it returns null, and
            // ConvertToCode128InputString turns that null into "".
            return ConvertToCode128InputString(AddCheckDigits(i));
        }

        /// <summary>
        /// Converts string input with parenthesis to encoded Qr input string
        /// </summary>
        /// <param name="i">String input</param>
        public static string GetAsQrInputString(string i)
        {
            string s = GetAsCode128InputString(i);
            // The result is the Code 128 string with its first three characters removed.
            return s.Remove(0, 3);
        }

        /// <summary>
        /// Changes string input to a format string
        /// </summary>
        /// <param name="i">String input from barcode data</param>
        /// <param name="format">Display text format</param>
        /// <param name="lineBreakAfterEachAi">Put each AI on its own line</param>
        public static string EncodeText(string i, Gs1AiTextFormat format, bool lineBreakAfterEachAi = false)
        {
            if (string.IsNullOrEmpty(i))
                return "";

            // Parsing and check-digit repair happen once, and both the encoded string and the mask
            // are derived from the same list.
            List<AiWithValue> list = AddCheckDigits(i);

            if (list == null)
                return "";

            string input = ConvertToCode128InputString(list);
            // The mask is built from the parsed pairs, so its '?' count follows the AI and value
            // lengths after check digits are fixed.
            string format_ = GetFormatNew(list, format, lineBreakAfterEachAi);
            return SetDisplayTextFormat(input, format_);
        }

        /// <summary>
        /// Changes string input to a format string
        /// </summary>
        /// <param name="i">String input from barcode data</param>
        /// <param name="format">String with display format</param>
        public static string EncodeText(string i, string format)
        {
            if (string.IsNullOrEmpty(i))
                return "";

            List<AiWithValue> list = AddCheckDigits(i);

            if (list == null)
                return "";

            string input = ConvertToCode128InputString(list);
            // The caller's format is used unchanged, so its '?' placeholders must line up with the
            // display text BarcodeData produces.
            return SetDisplayTextFormat(input, format);
        }

        /// <summary>
        /// Adds check digits to string input with AIs
        /// </summary>
        /// <param name="i">String input</param>
        private static List<AiWithValue> AddCheckDigits(string i)
        {
            List<AiWithValue> list = null;
            // The prefix decides which parser is used; both return null or an empty list on
            // failure, and both cases are rejected below.
            if (i.StartsWith(EmbeddedStrings.Lookup("", 59944)))
                list = ConvertFromParenths(i);
            else
                list = ConvertFromNormalInput(i);

            if (list == null)
                return null;
            if (list.Count == 0)
                return null;

            // Update check digits and check value lengths

            int n = list.Count;
            for (int t = 0; t < n; t++)
            {
                AiWithValue v = list[t];
                // Convert.ToInt32 throws on text that is not a number, so the AI text must be
                // numeric when it reaches this point.
                AiNumber? ai = Gs1AppIdentifiers.FindAi(Convert.ToInt32(v.Ai));
                AiNumber ai_;

                string validValue;
                int minLen, maxLen, vLen;

                if (ai != null)
                {
                    ai_ = (AiNumber)ai;
                    if(ai_.RequiresCheckDigit)
                    {
                        // The value must hold at least the digits before the check digit. With
                        // CheckDigitPosition 14, a 13-character value gets the digit appended, and
                        // a 14-character value has its 14th character replaced.
                        if (v.Value.Length < ai_.CheckDigitPosition - 1)
                            return null;
                        string v0 = v.Value.Substring(0, ai_.CheckDigitPosition - 1);
                        string v1 = "";
                        if (v.Value.Length >= ai_.CheckDigitPosition)
                            v1 = v.Value.Substring(ai_.CheckDigitPosition);

                        // Mod10 returns "" when the digits include a non-digit character, and that
                        // rejects the whole input.
                        string code = Mod10(v0);
                        if (code == "")
                            return null;

                        validValue = v0 + code + v1;
                    }
                    else
                    {
                        validValue = v.Value;
                    }

                    // Allowed length is the sum of the numeric and text limits, and it is checked
                    // after the check digit is inserted.
                    minLen = ai_.MinLengthNumeric + ai_.MinLengthText;
                    maxLen = ai_.MaxLengthNumeric + ai_.MaxLengthText;
                    vLen = validValue.Length;

                    if (vLen < minLen || vLen > maxLen)
                    {
                        return null;
                    }

                    // The pair is rebuilt with the AI's canonical text, so later steps see the
                    // repaired value.
                    list[t] = new AiWithValue(ai_.AiAsText, validValue);
                }
                else
                {
                    return null;
                }
            }

            return list;
        }

        /// <summary>
        /// Converts Application Standard and input into GS1 Code 128 input string
        /// </summary>
        /// <param name="i">Application Standard and input</param>
        private static string ConvertToCode128InputString(List<AiWithValue> i)
        {
            if (i == null)
                return "";

            // The string always opens with the marker. Another one follows each AI with
            // MustUseFnc1 unless it is the last pair, so two such AIs give "^FNC1" + ai1 + v1 +
            // "^FNC1" + ai2 + v2.
            string s = "^FNC1";
            int n = i.Count;
            for (int t = 0; t < n; t++)
            {
                AiNumber? ai = Gs1AppIdentifiers.FindAi(Convert.ToInt32(i[t].Ai));
                if (ai == null)
                    return "";

                s = s + ai?.AiAsText + i[t].Value;
                
                if ( ai?.MustUseFnc1 == true && t < n - 1)
                {
                    s = s + "^FNC1";
                }
            }
            return s;
        }

        /// <summary>
        /// Calculates Mod10 check digit from string input
        /// </summary>
        /// <param name="i">Input string</param>
        private static string Mod10(string i)
        {
            if (string.IsNullOrEmpty(i))
                return "";

            int l = i.Length;

            int k = 0;
            int t = l - 1;
            int n = 0;
            while (t >= 0)
            {
                // Subtracting 48 maps '0'..'9' to 0..9. Any other character falls outside that
                // range and returns "".
                n = i[t] - 48;
                if (n < 0 || n > 9)
                    return "";
                // Counting from the right, the first digit is weighted 3 and the next 1,
                // alternating. For "123": 3*3=9, then 9+2=11 gives 1, then 1+3=4, so the result is
                // 6.
                if ((l - t) % 2 == 0)
                    k += n;
                else
                    k += 3 * n;
                // Reducing modulo 10 on each step keeps k within 0..9 for any input length.
                k = k % 10;
                t--;
            }

            // A sum ending in 0 gives check digit 0 rather than 10.
            int result = 10 - k;
            if (result == 10)
                result = 0;

            return result.ToString();
        }

        /// <summary>
        /// If barcode data has parenthesis, split it to AI and input pairs
        /// </summary>
        /// <returns></returns>
        private static List<AiWithValue> ConvertFromParenths(string i)
        {
            List<AiWithValue> result = new List<AiWithValue>();
            // Each match is "(", digits, ")", then a run of characters other than '(', ')' and
            // '^'.
            MatchCollection mc = Regex.Matches(i, "(\\()(?<ai>[0-9]*)(\\)(?<input>[^\\(^\\)]*))");
            int nonMatchedCharCount = 0;

            foreach (Match m in mc)
            {
                if (!string.IsNullOrEmpty(m.Value))
                {
                    nonMatchedCharCount += m.Value.Length;
                    string ai = m.Groups["ai"].Captures[0].Value;
                    string input = m.Groups["input"].Captures[0].Value;
                    result.Add(new AiWithValue(ai, input));
                }
            }

            // The matched lengths must add up to the whole input, so any stray text, including a
            // '^' inside a value, makes the result null.
            if (nonMatchedCharCount != i.Length)
                return null;

            return result;
        }

        /// <summary>
        /// If barcode data doesn't have parenthesis, find AIs
        /// </summary>
        /// <returns></returns>
        private static List<AiWithValue> ConvertFromNormalInput(string i)
        {
            // A leading "]e0" prefix in any letter case is dropped before scanning.
            if (i.StartsWith("]e0", StringComparison.InvariantCultureIgnoreCase))
                i = i.Substring(3);

            List<AiWithValue> result = new List<AiWithValue>();

            BarcodeData bc = new BarcodeData();
            bc.Set(i, true);
            int n = bc.TheInts.Count;

            int ptr = 0;
            while (ptr < n)
            {
                // At least three elements must remain (two AI digits and one more), otherwise the
                // input is rejected.
                if (ptr + 2 >= n)
                    return null;

                // The first two elements are read as ASCII digits. If no AI matches, the code
                // tries three and then four digits while elements remain.
                int ai = (bc.TheInts[ptr++] - 48) * 10 + (bc.TheInts[ptr++] - 48);

                AiNumber? ai2 = Gs1AppIdentifiers.FindAi(ai);
                if (ai2 == null && ptr + 1 < n)
                {
                    ai = ai * 10 + bc.TheInts[ptr++] - 48;
                    ai2 = Gs1AppIdentifiers.FindAi(ai);
                }
                if (ai2 == null && ptr + 1 < n)
                {
                    ai = ai * 10 + bc.TheInts[ptr++] - 48;
                    ai2 = Gs1AppIdentifiers.FindAi(ai);
                }
                if (ai2 == null)
                {
                    return null;
                }

                string value = "";
                int valueLen = 0;
                int startIndex = ptr;

                AiNumber ai2_temp = (AiNumber)ai2;

                if (ai2_temp.MustUseFnc1)
                {
                    // The post-increment also consumes the 1001 element, so the next AI starts
                    // right after it. Without one, the value runs to the end.
                    while (ptr < n && bc.TheInts[ptr++] != 1001)
                    {
                        valueLen++;
                    }
                }
                else
                {
                    // A fixed-length AI takes exactly its maximum length, with no separator
                    // expected.
                    valueLen = ai2_temp.MaxLengthNumeric + ai2_temp.MaxLengthText;
                    ptr += valueLen;
                }

                for (int t = startIndex; t < startIndex + valueLen; t++)
                {
                    // A fixed-length value that would run past the data rejects the whole input.
                    if (startIndex + valueLen > n)
                        return null;
                    value += ((char)bc.TheInts[t]).ToString();
                }

                AiWithValue v = new AiWithValue(ai2_temp.AiAsText, value);
                
                result.Add(v);
            }
            return result;
        }

        /// <summary>
        /// Sets dislpay text format to barcode font
        /// </summary>
        /// <param name="i">Input string</param>
        /// <param name="format">Format string</param>
        private static string SetDisplayTextFormat(string i, string format)
        {
            BarcodeData bc = new BarcodeData();
            bc.Set(i, true);
            string result = bc.DisplayText;

            int n = result.Length;
            int u = 0;
            string t = "";
            // Each '?' takes the next display character and every other character is copied.
            // Format "(??)??" with display "0112" gives "(01)12".
            foreach (var c in format)
            {
                // Once the display text is used up, the rest of the format is dropped.
                if (u >= n)
                    break;

                if (c == '?')
                    t += result[u++].ToString();
                else
                    t += c.ToString();
            }
            // Display characters left over after the format ends are appended as they are.
            if (u < n) { t += result.Substring(u); }

            return t;
        }

        /// <summary>
        /// Gets the new display text format from parse result
        /// </summary>
        private static string GetFormatNew(List<AiWithValue> i, Gs1AiTextFormat format, bool lineBreakAfterEachAi = false)
        {
            string separator = "";
            // FormatText joins pairs with nothing, FormatText2 uses a space, and any format not
            // listed, FormatText4 included, keeps the empty separator.
            switch (format)
            {
                case Gs1AiTextFormat.FormatText:
                    separator = "";
                    break;
                case Gs1AiTextFormat.FormatText2:
                    separator = " ";
                    break;
                case Gs1AiTextFormat.FormatText3:
                    // This literal has no '?', so SetDisplayTextFormat copies it and then appends
                    // the whole display text.
                    return "Text: Not used";
            }

            // Every AI and value is masked by slicing this 200-character run of '?'.
            string mask = new string('?', 200);
            string s = "";
            for (int t = 0; t < i.Count; t++)
            {
                AiWithValue c = i[t];
                if (!string.IsNullOrEmpty(s) && !lineBreakAfterEachAi)
                    s += separator;

                // FormatText4 emits one '?' per character with no parentheses, so the text follows
                // the data unbroken.
                if (format == Gs1AiTextFormat.FormatText4)
                {
                    s += new string('?', c.Ai.Length + c.Value.Length);
                }
                else if (format == Gs1AiTextFormat.FormatText2 && c.Ai == "30")
                {
                    s += "? (30) ?";
                }
                else if (format == Gs1AiTextFormat.FormatText2 && c.Ai == "37")
                {
                    s += "? (37) ?";
                }
                else
                {
                    // The default mask for AI "01" with a 14-digit value under FormatText2 is
                    // "(??) " followed by fourteen '?'.
                    s = s + "(" + mask.Substring(0, c.Ai.Length) + ")" + separator + mask.Substring(0, c.Value.Length);
                }

                // With line breaks on, the separator between pairs is skipped and a newline
                // follows every pair except the last.
                if (lineBreakAfterEachAi && t != i.Count - 1)
                {
                    s += Environment.NewLine;
                }
            }
            return s;
        }

        /// <summary>
        /// Holds AI and value as string pair
        /// </summary>
        private struct AiWithValue
        {
            /// <summary>
            /// Chaining to this() initialises the struct's fields so the auto-properties can be
            /// assigned in the constructor.
            /// </summary>
            public AiWithValue(string ai, string value) : this()
            {
                Ai = ai;
                Value = value;
            }

            public string Ai { get; private set; }
            public string Value { get; private set; }
        }
    }
}

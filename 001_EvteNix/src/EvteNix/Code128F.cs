/*
 * Turns a string into the characters a Code 128 barcode font draws, either in one fixed subset or
 * with the subset chosen run by run. Encode loads the input into a BarcodeData as a list of ints
 * and stores the requested subset. CheckValid then runs the matching IsValid check, and only if it
 * passes does BuildPattern call Code128A, Code128B, Code128C or Code128Auto. Each builder emits a
 * start value, one value per symbol, a position-weighted modulo-103 checksum and the stop value
 * 106, then maps the values to font characters through EncodeValueIntoFont. The fixed-subset
 * builders append their checksum as bar characters from C128ToBars, and empty or invalid input
 * yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace EvteNix
{
    /// <summary>
    /// Keeps the input and the subset between the steps of Encode, while the validators and
    /// encoders are static and take the int list directly.
    /// </summary>
    internal class Code128F
    {           
        #region FUNCTION_DELCARATIONS

        /***************************************
         * Begin barcode specific constants
         ***************************************/

        private BarcodeData _MyData;					// everything the barcode class must have
        /// <summary>
        /// Set by Encode and read by CheckValid and BuildPattern, which switch on it instead of
        /// taking a parameter.
        /// </summary>
        private Code128Subset mySubset;
        /// <summary>
        /// Code128Auto's own state: the value decides which start char, which encoder and which
        /// switch char that method uses.
        /// </summary>
        private enum Subset {Auto, SubsetA, SubsetB};	// used internally to choose between Subsets A,B,C and start new subset

        /***************************************
         * End barcode specific constants
         ***************************************/

        #endregion

        #region String Encoding

        /// <summary>
        /// Determines the contents of the barcode with respect to the specified subset.
        /// </summary>
        /// <param name="subset">The subset in which to represent the barcode.</param>
        /// <returns>A barcode encoded string.</returns>
        public string Encode(string i, Code128Subset subset)
        {
            // Both fields must be set before CheckValid and BuildPattern run, because those read
            // them rather than taking arguments.
            this._MyData = new BarcodeData();

            this._MyData.Set(i, true);

            this.mySubset = subset;

            // An empty TheInts or any value outside the chosen subset's range gives "" rather than
            // an exception; only an enum value outside the four cases throws.
            return (CheckValid() ? BuildPattern() : "");
        }

        #endregion

        #region Code128 Specific

        // These values are the "magic values" based on the font used
        private const char BconstCharCode = 'g';
        /// <summary>
        /// The char codes of 'g' to 'j' are 103 to 106: Code128Auto appends 'g', 'h' or 'i' as its
        /// start value and 'j' as its stop value, and EncodeValueIntoFont later turns them into 203
        /// to 206.
        /// </summary>
        private const char AconstCharCode = 'h';
        private const char CconstCharCode = 'i';
        private const char StopConstCharCode = 'j';
        
        /// <summary>
        /// Maps a symbol value to the character the font draws for it: 0 becomes 232, 1 to 94 shift
        /// up by 32 (33 becomes 65), 95 to 99 become 227 to 231, and 100 to 106 become 200 to 206;
        /// any other value returns -1, so callers must pass 0 to 106.
        /// </summary>
        private static int EncodeValueIntoFont(int i)
        {
            if (i >= 0 && i <= 0)
                return 232;
            else if (i >= 1 && i <= 94)
                return i + 32;
            if (i >= 95 && i <= 99)
                return i + 132;
            else if (i == 100)
                return 200;
            else if (i == 101)
                return 201;
            else if (i == 102)
                return 202;
            else if (i == 103)
                return 203;
            else if (i == 104)
                return 204;
            else if (i == 105)
                return 205;
            else if (i == 106)
                return 206;
                
            return -1;
        }

        private bool CheckValid()
        {
            if (_MyData.TheInts.Count == 0) return false;

            switch (this.mySubset)
            {
                case Code128Subset.Auto:
                    return IsValidAuto(_MyData.TheInts);
                case Code128Subset.A:
                    return IsValidA(_MyData.TheInts);
                case Code128Subset.B:
                    return IsValidB(_MyData.TheInts);
                case Code128Subset.C:
                    return IsValidC(_MyData.TheInts);
            }

            // Reached only when mySubset holds a value that matches none of the cases, such as an
            // integer cast to Code128Subset.
            throw new InvalidEnumArgumentException(Strings.Code128_BarcodeCheckValid);
        }

        private string BuildPattern()
        {
            switch (mySubset)
            {
                case Code128Subset.Auto:
                    return Code128Auto(_MyData.TheInts);
                case Code128Subset.A:
                    return Code128A(_MyData.TheInts);
                case Code128Subset.B:
                    return Code128B(_MyData.TheInts);
                case Code128Subset.C:
                    return Code128C(_MyData.TheInts);
            }

            throw new InvalidEnumArgumentException(Strings.Code128_BarcodeBuildPattern);  
        }

        #region Validation

        /// <summary>
        /// Accepts codes 0 to 127 plus 1001 to 1004, which EncodeCharInA and EncodeCharInB map to
        /// 102, 97, 96, and 101 or 100.
        /// </summary>
        private static bool IsValidAuto(IEnumerable<int> i)
        {
            foreach (int character in i)
                if ((character < 0 || character > 127) &&
                    character != 1001 &&
                    character != 1002 &&
                    character != 1003 &&
                    character != 1004)
                    return false;
            return true;
        }

        /// <summary>
        /// Stops at 95 because EncodeCharInA maps codes only up to 95, so a lowercase letter or any
        /// other code from 96 to 127 makes the whole input invalid.
        /// </summary>
        private static bool IsValidA(IEnumerable<int> i)
        {
            foreach (int character in i)
                if ((character < 0 || character > 95) &&
                    character != 1001 &&
                    character != 1002 &&
                    character != 1003 &&
                    character != 1004)
                    return false;
            return true;
        }

        /// <summary>
        /// Same range as IsValidAuto: codes 0 to 31 lie outside EncodeCharInB's range but stay
        /// valid, because Code128B sends each one through a shift and EncodeCharInA.
        /// </summary>
        private static bool IsValidB(IEnumerable<int> i)
        {
            foreach (int character in i)
                if ((character < 0 || character > 127) &&
                    character != 1001 &&
                    character != 1002 &&
                    character != 1003 &&
                    character != 1004)
                    return false;
            return true;
        }

        /// <summary>
        /// Only digits and 1001 pass; the digit count resets at each 1001, and every run, including
        /// the last, must be even so Code128C can pair it, so "12",1001,"34" passes while "123" or
        /// "1",1001 fails.
        /// </summary>
        private static bool IsValidC(IEnumerable<int> i)
        {
            var consecutiveDigitsCount = 0;

            foreach (var character in i)
                if (character >= '0' && character <= '9')
                    ++consecutiveDigitsCount;
                else if (character == 1001)
                {
                    if (MyMath.IsOdd(consecutiveDigitsCount)) return false;

                    consecutiveDigitsCount = 0;
                }
                else
                    return false;
            return MyMath.IsEven(consecutiveDigitsCount);
        }

        #endregion

        #region Character Encoding

        /// <summary>
        /// Starts the total at 104 and weights each emitted symbol by its position from 1, where a
        /// shift and the character after it take two positions; for "AB" the total is 104 + 33*1 +
        /// 34*2 = 205, and 205 % 103 = 102 is the checksum.
        /// </summary>
        static string Code128B(IEnumerable<int> i)
        {
            var total = 104;
            var unescapedLocation = 1;
            var sbEncoded = new StringBuilder();

            sbEncoded.Append(((char) EncodeValueIntoFont(104)));

            foreach (var character in i)
            {
                // Codes 0 to 31 have no value in EncodeCharInB, so they are sent as the shift
                // value 98 followed by their EncodeCharInA value; 13 becomes 98 and then 77.
                if (IsSubsetAExclusive(character))
                {
                    sbEncoded.Append((char)EncodeValueIntoFont(98));

                    total += 98*unescapedLocation;
                    ++unescapedLocation;

                    var asciiValue = EncodeCharInA(character);
                    // This value is appended as the six characters from C128ToBars, not as one
                    // EncodeValueIntoFont character as in the else branch.
                    sbEncoded.Append(C128ToBars((char)asciiValue));

                    total += asciiValue*unescapedLocation;
                    ++unescapedLocation;
                }
                else
                {
                    var asciiValue = EncodeCharInB(character);
                    sbEncoded.Append(((char)EncodeValueIntoFont((ushort)asciiValue)));

                    total += asciiValue*unescapedLocation;
                    ++unescapedLocation;
                }
            }

            // The remainder lies between 0 and 102, inside C128ToBars' table, and the stop value
            // 106 follows it.
            total = total % 103;
            sbEncoded.Append(C128ToBars((char)total));

            sbEncoded.Append((char)EncodeValueIntoFont(106));
            return sbEncoded.ToString();
        }

        /// <summary>
        /// Uses the same checksum scheme as Code128B with start value 103 and no shifts, since
        /// IsValidA admits only codes EncodeCharInA maps; a carriage return, 13, becomes value 77
        /// and font character 109.
        /// </summary>
        static string Code128A(IEnumerable<int> i)
        {
            var total = 103;
            var unescapedLocation = 1;
            var sbEncoded = new StringBuilder();
            sbEncoded.Append((char)EncodeValueIntoFont(103));
            foreach (var character in i)
            {
                var asciiValue = EncodeCharInA(character);

                sbEncoded.Append(((char)EncodeValueIntoFont((ushort)asciiValue)));

                total += asciiValue*unescapedLocation;
                ++unescapedLocation;                
            }

            total = total % 103;
            sbEncoded.Append(C128ToBars((char)total));
            sbEncoded.Append((char)EncodeValueIntoFont(106));

            return sbEncoded.ToString();
        }

        /// <summary>
        /// Walks the list by index in pairs: evenCharacter marks the first place of a pair, where a
        /// digit is held as tens and completed by the next digit, while a 1001 there is emitted
        /// alone as 102 at once. A trailing unpaired digit would never be emitted, which IsValidC
        /// rules out beforehand.
        /// </summary>
        static string Code128C(List<int> i)
        {
            var total = 105;
            var unescapedLocation = 1;
            var sbEncoded = new StringBuilder();

            sbEncoded.Append((char)EncodeValueIntoFont(105));

            var intCount = i.Count;

            var curVal = 0;

            var evenCharacter = true;

            var foundOne = false;

            for (var j = 0; j < intCount; j++)
            {
                if (evenCharacter)
                {
                    if (i[j] == 1001)
                    {
                        curVal = 1001;
                        foundOne = true;
                    }
                    else
                        curVal = MyMath.ToDigit(((char)i[j]))*10;
                    evenCharacter = false;
                }
                else
                {
                    // If ToDigit gives each digit's value, "1234" emits 12 and 34, and the
                    // checksum is (105 + 12*1 + 34*2) % 103 = 82.
                    curVal += MyMath.ToDigit(((char)i[j]));
                    foundOne = true;
                }
                if (foundOne)
                {
                    var asciiValue = EncodeTwoCharsInC(curVal);
                    sbEncoded.Append((char)EncodeValueIntoFont((ushort)asciiValue));

                    total += asciiValue*unescapedLocation;

                    ++unescapedLocation;

                    foundOne = false;
                    // Resetting evenCharacter after each emitted symbol makes the next item the
                    // first of a new pair.
                    evenCharacter = true;
                }
            }

            total = total % 103;
            sbEncoded.Append(C128ToBars((char)total));
            sbEncoded.Append((char)EncodeValueIntoFont(106));

            return sbEncoded.ToString();
        }

        /// <summary>
        /// Collects symbol values as chars in sbReturn while switching subsets, and only at the end
        /// maps every char, checksum and stop included, through EncodeValueIntoFont. The
        /// Subset.Auto branch encodes with EncodeCharInA, Subset.SubsetA with EncodeCharInB and
        /// Subset.SubsetB with EncodeTwoCharsInC, and the start chars 'g', 'h' and 'i' are the
        /// values 103, 104 and 105 that Code128A, Code128B and Code128C start with.
        /// </summary>
        private static string Code128Auto(List<int> i)
        {
            var sbReturn = new StringBuilder();

            var subset = DetermineStartSubset(i);

            switch (subset)
            {
                case Subset.Auto:
                    sbReturn.Append(BconstCharCode);
                    break;
                case Subset.SubsetA:
                    sbReturn.Append(AconstCharCode);
                    break;
                case Subset.SubsetB:
                    sbReturn.Append(CconstCharCode);
                    break;
            }

            // counter moves only when a branch consumes input; a branch that just appends a switch
            // char continues with the same counter, so the new subset looks at the same characters
            // again.
            for (var counter = 0; counter < i.Count; ) // NO CHAR INCREMENT AT END OF FOR LOOP
            {
                // subString is the unconsumed tail, and every count helper looks only at its
                // leading run.
                var subString = i.GetRange(counter, i.Count - counter);

                if (subset == Subset.SubsetB)
                {
                    // Counts digits plus each 1001 as one item, stopping at a 1001 that follows an
                    // odd number of digits, so the loop below can emit pairs and lone 1001s in
                    // order.
                    var numDigits = CountConsecutiveDigitsOrFnc1AsOneDigit(subString);

                    var numCount = 0;

                    for (var z = 0; z < numDigits; z++)
                    {
                        if (subString[z] == 1001)
                        {
                            sbReturn.Append(EncodeTwoCharsInC(1001));
                            ++numCount;
                        }
                        else
                        {
                            // A last digit without a partner is skipped here and left for the next
                            // subset, which leaves numCount short of numDigits.
                            if (z + 1 < numDigits)
                            {
                                var digit = (subString[z] - '0') * 10 + (subString[z + 1] - '0');
                                sbReturn.Append(EncodeTwoCharsInC(digit));
                                ++z;
                                numCount += 2;
                            }                      
                        }
                    }

                    counter += numCount;

                    // For "12",1001,"3" numDigits is 4 but numCount is 3, so the leftover "3"
                    // alone picks the next subset, here Subset.SubsetA, and is encoded there with
                    // EncodeCharInB.
                    if (numCount != numDigits && counter < i.Count)
                    {
                        var d = subString[numCount];

                        var l = new List<int> {d};

                        subset = DetermineStartSubset(l);
                        sbReturn.Append(GetSubsetSwitchChar(subset));
                    }
                    else if (counter < i.Count && numDigits == 0)
                    {
                        // Reached when the tail starts with a character that is neither a digit
                        // nor an accepted 1001, so the whole remainder decides the next subset.
                        subset = DetermineStartSubset(i.GetRange(counter, i.Count - counter));
                        sbReturn.Append(GetSubsetSwitchChar(subset));
                    } 
                }
                else if (subset == Subset.Auto)
                {
                    // Four or more digits, with a 1001 counted as two, justify a switch to
                    // Subset.SubsetB; shorter runs stay in this subset.
                    if (CountConsecutiveDigitsOrFnc1(subString) >= 4)
                    {
                        subset = Subset.SubsetB;
                        sbReturn.Append(GetSubsetSwitchChar(subset));
                        continue;
                    }

                    // A single leading code from 96 to 127 is sent as the shift value 98 plus its
                    // EncodeCharInB value, while a run of two or more switches with value 100
                    // instead.
                    if (CountSubsetBExclusiveChars(subString) == 1)
                    {
                        sbReturn.Append('b');
                        sbReturn.Append(EncodeCharInB(subString[0]));
                        ++counter;
                        continue;
                    }

                    if (CountSubsetBExclusiveChars(subString) > 1)
                    {
                        subset = Subset.SubsetA;
                        sbReturn.Append(GetSubsetSwitchChar(subset));
                        continue;
                    }

                    // Anything else, including digit runs shorter than four and 1001 to 1004, goes
                    // out through EncodeCharInA and consumes one item.
                    sbReturn.Append(EncodeCharInA(subString[0]));
                    ++counter;
                }
                else if (subset == Subset.SubsetA)
                {
                    var numDigits = CountConsecutiveDigitsOrFnc1(subString);

                    if (numDigits >= 4)
                    {
                        subset = Subset.SubsetB;
                        sbReturn.Append(GetSubsetSwitchChar(subset));
                        continue;
                    }

                    // Mirrors the Subset.Auto branch: one leading code from 0 to 31 goes out as 98
                    // plus its EncodeCharInA value, and a longer run switches with value 101.
                    if (CountSubsetAExclusiveChars(subString) == 1)
                    {
                        sbReturn.Append('b');
                        sbReturn.Append(EncodeCharInA(subString[0]));
                        ++counter;
                        continue;
                    }

                    if (CountSubsetAExclusiveChars(subString) > 1)
                    {
                        subset = Subset.Auto;
                        sbReturn.Append(GetSubsetSwitchChar(subset));
                        continue;
                    }

                    // The leading character is not from 0 to 31 here, so EncodeCharInB has a value
                    // for it.
                    sbReturn.Append(EncodeCharInB(subString[0]));
                    ++counter;
                }
            }

            var total = 0;

            for (var k = 0; k < sbReturn.Length; k++)
            {
                // Weights run 1, 1, 2, 3 and on, so the start char and the first symbol both count
                // once; with start 104 and "AB" as 33 and 34 the total is 104 + 33 + 68 = 205,
                // giving checksum 102.
                var unescapedLocation = k == 0 ? 1 : k;

                total += ((ushort)sbReturn[k])*unescapedLocation;
            }
            total %= 103;

            // The checksum and the stop char are appended as raw values so the loop below maps
            // them along with everything else; "AB" ends up as characters 204, 65, 66, 202 and
            // 206.
            sbReturn.Append((char)total);

            sbReturn.Append(StopConstCharCode);

            var toEncode = sbReturn.ToString();

            var encoded = "";

            foreach (var character in toEncode)
                encoded += ((char)EncodeValueIntoFont(character)).ToString();

            return encoded;
        }

        /// <summary>
        /// Counts the leading run of digits, adding two for each 1001 that follows an even count so
        /// it weighs like a digit pair, and stops at a 1001 after an odd count; "12",1001,"34"
        /// gives 6 and "1",1001 gives 1.
        /// </summary>
        private static int CountConsecutiveDigitsOrFnc1(List<int> i)
        {
            var count = 0;

            foreach (var digit in i)
                if (digit >= '0' && digit <= '9')
                    ++count;
                else if (digit == 1001)
                {
                    if (MyMath.IsEven(count))
                        count += 2;
                    else return count;
                }
                else return count;
            return count;
        }

        /// <summary>
        /// Like CountConsecutiveDigitsOrFnc1 but adds one per accepted 1001, giving the number of
        /// list items the Subset.SubsetB branch can walk; oneless holds the digits since the last
        /// 1001 and decides whether a 1001 is accepted, so "12",1001,"3" gives 4.
        /// </summary>
        private static int CountConsecutiveDigitsOrFnc1AsOneDigit(List<int> i)
        {
            var count = 0;
            var oneless = 0;

            foreach (var digit in i)
                if (digit >= '0' && digit <= '9')
                {
                    ++count;
                    ++oneless;
                }
                else if (digit == 1001)
                {
                    if (MyMath.IsEven(oneless))
                    {
                        ++count;
                        oneless = 0;
                    }
                    else return count;
                }
                else return count;
            return count;
        }

        /// <summary>
        /// Picks Subset.SubsetB when the leading run counts exactly 2 or at least 4. Otherwise a
        /// code from 0 to 31 before any code from 96 to 127 gives Subset.Auto, and everything else
        /// gives Subset.SubsetA: a tab alone gives Subset.Auto, "a" then a tab gives
        /// Subset.SubsetA, and "12" gives Subset.SubsetB.
        /// </summary>
        private static Subset DetermineStartSubset(List<int> i)
        {
            var count = CountConsecutiveDigitsOrFnc1(i);

            var subsetThree = count == 2;

            if (subsetThree || count >= 4)
                return Subset.SubsetB;

            var subsetA = false;

            foreach (var character in i)
            {
                if (IsSubsetBExclusive(character)) subsetA = true;

                if (!subsetA && IsSubsetAExclusive(character)) return Subset.Auto;
            }

            return Subset.SubsetA;
        }

        /// <summary>
        /// Returns chars whose values are 101 for Subset.Auto, 100 for Subset.SubsetA and 99 for
        /// Subset.SubsetB, naming the subset being entered.
        /// </summary>
        private static char GetSubsetSwitchChar(Subset i)
        {
            switch (i)
            {
                case Subset.Auto:
                    return 'e';
                case Subset.SubsetA:
                    return 'd';
                case Subset.SubsetB:
                    return 'c';
            }

            throw new ArgumentException(Strings.Code128_BarcodeGetSubsetSwitchChar);
        }

        /// <summary>
        /// Codes 0 to 31 map to 64 to 95 and codes 32 to 95 map to 0 to 63, so a space becomes 0
        /// and 'A' becomes 33; 1001 to 1004 map to 102, 97, 96 and 101, and anything else throws
        /// ArgumentException.
        /// </summary>
        private static char EncodeCharInA(int i)
        {
            if (i >= 0 && i <= 31)
                return (char)(i + 64);
            if (i >= 32 && i <= 95)
                return (char)(i - 32);

            switch (i)
            {
                case 1001:
                    return 'f';
                case 1002:
                    return 'a';
                case 1003:
                    return '`';
                case 1004:
                    return 'e';
            }
            
            throw new ArgumentException(Strings.Code128_BarcodeEncodeCharA);
        }

        /// <summary>
        /// Codes 32 to 127 map to 0 to 95 and 1001 to 1004 map to 102, 97, 96 and 100; codes below
        /// 32 throw, which is why callers send them through EncodeCharInA after a shift.
        /// </summary>
        private static char EncodeCharInB(int i)
        {
            if (i >= 32 && i <= 127)
                return (char)(i - 32);
                
            switch (i)
            {
                case 1001:
                    return 'f';
                case 1002:
                    return 'a';
                case 1003:
                    return '`';
                case 1004:
                    return 'd';
            }

            throw new ArgumentException(Strings.Code128_BarcodeEncodeCharB);
        }

        /// <summary>
        /// Takes an already combined pair value from 0 to 99, which it returns unchanged, or 1001,
        /// which it returns as 102; pairing the digits is the caller's job.
        /// </summary>
        private static char EncodeTwoCharsInC(int i)
        {
            if (i >= 0 && i <= 99)
                return (char)i;

            if (i == 1001)
                return 'f';
                
            throw new ArgumentException(Strings.Code128_BarcodeEncodeCharC);
        }

        /// <summary>
        /// Gives the length of the leading run of codes 0 to 31, not a count over the whole list,
        /// and 0 for an empty list.
        /// </summary>
        private static int CountSubsetAExclusiveChars(IEnumerable<int> i)
        {
            var count = 0;

            foreach (var character in i)
            {
                if (IsSubsetAExclusive(character))
                    ++count;
                else
                    return count;
            }

            return count;
        }

        /// <summary>
        /// The same leading-run count, for codes 96 to 127.
        /// </summary>
        private static int CountSubsetBExclusiveChars(IEnumerable<int> i)
        {
            var count = 0;

            foreach (var character in i)
            {
                if (IsSubsetBExclusive(character))
                    ++count;
                else
                    return count;
            }

            return count;
        }

        /// <summary>
        /// Codes only EncodeCharInA can map.
        /// </summary>
        private static bool IsSubsetAExclusive(int i)
        {
            return i >= 0 && i <= 31;
        }

        /// <summary>
        /// Codes only EncodeCharInB can map.
        /// </summary>
        private static bool IsSubsetBExclusive(int i)
        {
            return i >= 96 && i <= 127;
        }

        /// <summary>
        /// Expands one symbol value into six characters, one for each bar or space width in the
        /// table. Each width digit from 1 to 4 becomes 180 to 183 at even positions and 184 to 187
        /// at odd ones, so a '2' at an even position becomes 181. i must be at most 106, because
        /// the table holds 107 six-digit patterns.
        /// </summary>
        private static string C128ToBars(char i)
        {
            var bars = "";

            const string c128Bars = "212222" + //	0
                                    "222122" + //	1
                                    "222221" + //	2
                                    "121223" + //	3
                                    "121322" + //	4
                                    "131222" + //	5
                                    "122213" + //	6
                                    "122312" + //	7
                                    "132212" + //	8
                                    "221213" + //	9
                                    "221312" + //  10
                                    "231212" + //  11
                                    "112232" + //  12
                                    "122132" + //  13
                                    "122231" + //  14
                                    "113222" + //  15
                                    "123122" + //  16
                                    "123221" + //  17
                                    "223211" + //  18
                                    "221132" + //  19
                                    "221231" + //  20
                                    "213212" + //  21
                                    "223112" + //  22
                                    "312131" + //  23
                                    "311222" + //  24
                                    "321122" + //  25
                                    "321221" + //  26
                                    "312212" + //  27
                                    "322112" + //  28
                                    "322211" + //  29
                                    "212123" + //  30
                                    "212321" + //  31
                                    "232121" + //  32
                                    "111323" + //  33
                                    "131123" + //  34
                                    "131321" + //  35
                                    "112313" + //  36
                                    "132113" + //  37
                                    "132311" + //  38
                                    "211313" + //  39
                                    "231113" + //  40
                                    "231311" + //  41
                                    "112133" + //  42
                                    "112331" + //  43
                                    "132131" + //  44
                                    "113123" + //  45
                                    "113321" + //  46
                                    "133121" + //  47
                                    "313121" + //  48
                                    "211331" + //  49
                                    "231131" + //  50
                                    "213113" + //  51
                                    "213311" + //  52
                                    "213131" + //  53
                                    "311123" + //  54
                                    "311321" + //  55
                                    "331121" + //  56
                                    "312113" + //  57
                                    "312311" + //  58
                                    "332111" + //  59
                                    "314111" + //  60
                                    "221411" + //  61
                                    "431111" + //  62
                                    "111224" + //  63
                                    "111422" + //  64
                                    "121124" + //  65
                                    "121421" + //  66
                                    "141122" + //  67
                                    "141221" + //  68
                                    "112214" + //  69
                                    "112412" + //  70
                                    "122114" + //  71
                                    "122411" + //  72
                                    "142112" + //  73
                                    "142211" + //  74
                                    "241211" + //  75
                                    "221114" + //  76
                                    "413111" + //  77
                                    "241112" + //  78
                                    "134111" + //  79
                                    "111242" + //  80
                                    "121142" + //  81
                                    "121241" + //  82
                                    "114212" + //  83
                                    "124112" + //  84
                                    "124211" + //  85
                                    "411212" + //  86
                                    "421112" + //  87
                                    "421211" + //  88
                                    "212141" + //  89
                                    "214121" + //  90
                                    "412121" + //  91
                                    "111143" + //  92
                                    "111341" + //  93
                                    "131141" + //  94
                                    "114113" + //  95
                                    "114311" + //  96
                                    "411113" + //  97
                                    "411311" + //  98
                                    "113141" + //  99
                                    "114131" + // 100
                                    "311141" + // 101
                                    "411131" + // 102
                                    "211412" + // 103
                                    "211214" + // 104
                                    "211232" + // 105
                                    "233111"; // 106

            for (var counter = 0; counter < 6; counter++)
            {
                // Convert.ToInt32 of a char gives its code, so subtracting 48 yields the width
                // digit, and the extra 1 puts width 1 at offset 0.
                var digit = Convert.ToInt32(c128Bars[(i*6) + counter]) - 48 - 1;

                var asciiValue = 0;

                if (counter%2 == 0)
                    asciiValue += 180;
                else
                    asciiValue += 184;

                asciiValue += digit;

                bars += ((char) asciiValue);
            }

            return bars;
        }

        #endregion

        #endregion
    }
}

/*
 * Tests Code128Fonts, whose methods return strings of barcode-font characters rather than images.
 * Results are compared as character codes, so every start, data, check and stop character is
 * visible as a number. The tests cover the automatic and explicit subsets, refusal of input a
 * subset cannot hold, GS1-128 with its application identifiers and check digit, the human-readable
 * text forms, Mod10 and the hex spellings.
 */
using System.Linq;
using CRUFLEvteNix.Code128;
using Xunit;

namespace Tests
{
    // Code128Fonts as a report formula calls it: each method returns the characters of the barcode font.
    public class EvteNixTests
    {
        readonly Code128Fonts fonts = new Code128Fonts();

        /// <summary>
        /// Turns each returned character into its code, so expectations can be written as number
        /// arrays.
        /// </summary>
        static int[] Codes(string s) => s.Select(c => (int)c).ToArray();

        [Fact]
        public void Code128AutoEncodesTextAndDigits()
        {
            // Start B has value 104 and A, B, C have values 33, 34, 35: 104 + 33×1 + 34×2 + 35×3 =
            // 310, and 310 mod 103 = 1, drawn as character 33 before stop 206.
            Assert.Equal(new[] { 204, 65, 66, 67, 33, 206 }, Codes(fonts.Code128Auto("ABC")));
            // All digits pick subset C: start 205, then pairs 12 and 34 drawn as 44 and 66; the
            // check is (105 + 12×1 + 34×2) mod 103 = 185 mod 103 = 82, drawn as 114.
            Assert.Equal(new[] { 205, 44, 66, 114, 206 }, Codes(fonts.Code128Auto("1234")));
        }

        [Fact]
        public void ExplicitSubsetsStartWithTheirStartCharacter()
        {
            Assert.Equal(new[] { 203, 65, 66, 49 }, Codes(fonts.Code128A("AB1")).Take(4));
            Assert.Equal(new[] { 204, 65, 98, 49 }, Codes(fonts.Code128B("Ab1")).Take(4));
            Assert.Equal(new[] { 205, 44, 66, 88 }, Codes(fonts.Code128C("123456")).Take(4));
            Assert.Equal(206, fonts.Code128C("123456").Last());
        }

        [Fact]
        public void Code128CRefusesAnOddNumberOfDigits()
        {
            // An odd count of digits cannot be split into C pairs, and lowercase text has no place
            // in subset A; both come back as an empty string.
            Assert.Equal("", fonts.Code128C("123"));
            Assert.Equal("", fonts.Code128A("abc"));
        }

        /// <summary>
        /// The check value 71 comes from 105 + 102×1 + 1×2 + 9×3 + 50×4 + 11×5 + 1×6 + 53×7 + 0×8 +
        /// 3×9 = 895, and 895 mod 103 = 71.
        /// </summary>
        [Fact]
        public void GS1128EncodesFnc1TheAiWithItsLeadingZeroAndTheCheck()
        {
            // start C, FNC1, 01 09 50 11 01 53 00 03, check (value 71), stop
            Assert.Equal(new[] { 205, 202, 33, 41, 82, 43, 33, 85, 232, 35, 103, 206 }, Codes(fonts.GS1128("(01)09501101530003")));
            // a variable-length AI after a fixed one: code B for the text
            Assert.Equal(new[] { 205, 202, 33, 41, 82, 43, 33, 85, 232, 35, 42, 200, 65, 66, 67, 56, 206 }, Codes(fonts.GS1128("(01)09501101530003(10)ABC")));
        }

        [Fact]
        public void GS1128MendsTheGtinCheckDigitAndRefusesUnknownInput()
        {
            // The wrong final digit 9 is replaced by the computed 3, so both inputs give the same
            // characters.
            Assert.Equal(fonts.GS1128("(01)09501101530003"), fonts.GS1128("(01)09501101530009"));
            // An identifier with no data, and AI 01 with too few digits, both give an empty
            // string.
            Assert.Equal("", fonts.GS1128("(99)"));
            Assert.Equal("", fonts.GS1128("(01)123"));
        }

        [Fact]
        public void GS1128TextFormats()
        {
            const string input = "(01)09501101530003(10)ABC";
            Assert.Equal("(01)09501101530003(10)ABC", fonts.GS1128FormatText(input));
            Assert.Equal("(01) 09501101530003 (10) ABC", fonts.GS1128FormatText2(input));
            Assert.StartsWith("Text: Not used", fonts.GS1128FormatText3(input));
            Assert.Equal("010950110153000310ABC", fonts.GS1128FormatText4(input));
            // Each '?' in the mask is filled in turn by the next character of the AIs and their
            // data, and the other mask characters are copied as they stand.
            Assert.Equal("[01] 09501101530003 [10] ABC", fonts.GS1128FormatTextCustom(input, "[??] ?????????????? [??] ???"));
        }

        [Fact]
        public void Mod10GivesTheGs1CheckDigit()
        {
            // With weights 3 and 1 from the right, the digits sum to 47, and 50 − 47 gives 3, the
            // same digit that ends the GTIN 09501101530003 above; a letter gives an empty result.
            Assert.Equal("3", fonts.Mod10("950110153000"));
            Assert.Equal("", fonts.Mod10("95A"));
        }

        [Fact]
        public void HexFormsSpellTheFontCharacters()
        {
            // The same codes as Code128Auto("ABC") written as two uppercase hex digits each: CC =
            // 204, CE = 206.
            Assert.Equal("CC41424321CE", fonts.Code128AutoHex("ABC"));
            Assert.Equal("CDCA2129522B2155E82367CE", fonts.GS1128Hex("(01)09501101530003"));
        }
    }
}

/*
 * Static helpers for parity tests, digit conversion, ASCII and character-membership checks, double
 * comparison within a fixed tolerance, and computing one weighted mod-10 check digit from a digit
 * string.
 */
using System;

namespace EvteNix
{
    static class MyMath 
    {
        /// <summary>
        /// The three comparison methods share this absolute tolerance, so it does not scale with
        /// the size of the values compared.
        /// </summary>
        private const double TOLERANCE = 0.000000001;

        public static bool IsEven(int i)
        {
            return (i % 2) == 0;
        }

        public static bool IsOdd(int i)
        {
            // Testing against nonzero keeps negative odd values correct, since -3 % 2 is -1.
            return (i % 2) != 0;
        }

        public static int ToDigit(char i)
        {
            if ((i < '0') || (i > '9'))
            {
                throw new ArgumentException(Resource.InvalidChar);
            }

            return i - '0';
        }

        public static bool IsAscii128(int i)
        {
            return ((i >= 0) && (i < 128));
        }

        public static bool IsCharValid(int i, string s)
        {
            // Casting to char truncates values above 65535 before the substring search.
            return s.Contains(((char)i).ToString());
        }

        public static bool IsEqualTo(double i, double s)
        {
            return Math.Abs(i - s) < TOLERANCE;
        }

        public static bool AreEqual(double i, double s)
        {
            return (Math.Abs(i - s)) < TOLERANCE;
        }

        public static bool EqualsZero(double i)
        {
            return (Math.Abs(i)) < TOLERANCE;
        }

        public static string Mod10(string s)
        {
            if (String.IsNullOrEmpty(s)) return "";

            // Digits are scanned from the rightmost one, and any non-digit makes the method return
            // an empty string.
            int l = s.Length;
            int sum;
            for (sum = 0; l > 0; l--)
            {
                int digit = s[l - 1] - '0';
                if ((digit < 0) || (digit > 9)) return "";
                // Position counted from the right starting at 1; odd positions weigh 3 and even
                // positions weigh 1.
                if (((s.Length - l + 1) % 2) == 0)
                    sum += digit;
                else
                    sum += 3 * digit;

                sum = sum % 10;
            }
            // A sum of 0 gives check digit 0. Example "12": 2*3=6, then 6+1=7, so the check digit
            // is 3.
            int cs = 10 - sum;
            if (cs == 10) cs = 0;

            return cs.ToString();
        }
    }
}

/*
 * Holds one application identifier entry as an immutable value: its number, numeric and text
 * length bounds, a content description and title, and whether an extra digit follows the
 * identifier. Every constructor chains into the nine-argument one, which also derives two flags.
 * mustUseFnc1 comes from looking up the identifier's two-digit prefix in
 * Gs1AppIdentifiers.AiCodeIndices, and requiresCheckDigit comes from the check-digit position.
 */
using System;

namespace EvteNix
{
    internal struct AiNumber
    {
        readonly int applicationIdentifier;
        readonly string dataContent;
        readonly string dataTitle;
        readonly int minLengthNumeric;
        readonly int maxLengthNumeric;
        readonly int minLengthText;
        readonly int maxLengthText;
        readonly bool addDigitToAi;
        readonly bool mustUseFnc1;
        readonly bool requiresCheckDigit;
        readonly int checkDigitPosition;

        public int ApplicationIdentifier
        {
            get => this.applicationIdentifier;
        }

        public string AiAsText
        {
            get
            {
                // Pads single-digit identifiers to two characters, so 1 gives "01", while 10 and
                // 3103 come back unchanged as "10" and "3103".
                var i = this.ApplicationIdentifier;
                return i > 9 ? "" + this.ApplicationIdentifier : "0" + this.ApplicationIdentifier;
            }
        }

        public string DataContent
        {
            get => this.dataContent;
        }

        public string DataTitle
        {
            get => this.dataTitle;
        }

        public int MinLengthNumeric
        {
            get => this.minLengthNumeric;
        }

        public int MaxLengthNumeric
        {
            get => this.maxLengthNumeric;
        }

        public int MinLengthText
        {
            get => this.minLengthText;
        }

        public int MaxLengthText
        {
            get => this.maxLengthText;
        }

        public bool AddDigitToAi
        {
            get => this.addDigitToAi;
        }

        public bool MustUseFnc1
        {
            get => this.mustUseFnc1;
        }

        public bool RequiresCheckDigit
        {
            get => this.requiresCheckDigit;
        }

        public int CheckDigitPosition
        {
            get => this.checkDigitPosition;
        }

        /// <summary>
        /// Defaults to no extra digit and check-digit position 0, so RequiresCheckDigit is false.
        /// </summary>
        public AiNumber(int ai, int minLengthNumeric, int maxLengthNumeric, int minLengthText, int maxLengthText, string dataContent, string dataTitle) : this(ai, minLengthNumeric, maxLengthNumeric, minLengthText, maxLengthText, dataContent, dataTitle, false, 0)
        {
        }

        public AiNumber(int ai, int minLengthNumeric, int maxLengthNumeric, int minLengthText, int maxLengthText, string dataContent, string dataTitle, bool extraDigitForAi) : this(ai, minLengthNumeric, maxLengthNumeric, minLengthText, maxLengthText, dataContent, dataTitle, extraDigitForAi, 0)
        {
        }

        /// <summary>
        /// A positive position here turns on RequiresCheckDigit, while 0 or a negative value leaves
        /// it off.
        /// </summary>
        public AiNumber(int ai, int minLengthNumeric, int maxLengthNumeric, int minLengthText, int maxLengthText, string dataContent, string dataTitle, int checkDigitPosition) : this(ai, minLengthNumeric, maxLengthNumeric, minLengthText, maxLengthText, dataContent, dataTitle, false, checkDigitPosition)
        {
        }

        public AiNumber(int ai, int minLengthNumeric, int maxLengthNumeric, int minLengthText, int maxLengthText, string dataContent, string dataTitle, bool extraDigitForAi, int checkDigitPosition)
        {
            this.applicationIdentifier = ai;
            this.minLengthNumeric = minLengthNumeric;
            this.maxLengthNumeric = maxLengthNumeric;
            this.minLengthText = minLengthText;
            this.maxLengthText = maxLengthText;
            this.dataContent = dataContent;
            this.dataTitle = dataTitle;
            this.addDigitToAi = extraDigitForAi;
            // Integer division reduces three- and four-digit identifiers to their first two digits
            // for the lookup, so 310 and 3103 both become 31, while values up to 99 stay as they
            // are.
            var i = ai;
            if (ai > 999) i = ai / 100;
            else if (ai > 99) i = ai / 10;
            var j = false;
            // Linear scan that stops at the first entry equal to the reduced prefix.
            foreach (var k in Gs1AppIdentifiers.AiCodeIndices)
            {
                if (!k.Equals(i)) continue;
                j = true;
                break;
            }
            // FNC1 is required exactly when the prefix is absent from AiCodeIndices, and any
            // identifier whose prefix is listed gets false.
            this.mustUseFnc1 = !j;
            this.checkDigitPosition = checkDigitPosition;
            this.requiresCheckDigit = checkDigitPosition > 0;
        }
    }
}

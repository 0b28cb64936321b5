/*
 * Builds a fixed table of numbered entries once and answers lookups against it through FindAi.
 * Each entry pairs an integer identifier with numeric and text length limits and two texts, all
 * fetched with EmbeddedStrings.Lookup. The static constructor sets every static field before any
 * member is first used, so FindAi never sees an empty table. FindAi scans the table in declaration
 * order. It returns either the stored entry whose identifier equals the query or, for queries
 * above 1000, a newly built entry copied from a flagged row whose identifier is the query with its
 * last digit dropped. Two standalone texts and a list of integers are also exposed as public
 * fields; FindAi reads neither.
 */
namespace EvteNix
{
    /// <summary>
    /// Being static, the class holds one table shared by the whole process, and being internal, its
    /// members are reachable only from inside this assembly.
    /// </summary>
    internal static class Gs1AppIdentifiers
    {
        /// <summary>
        /// Set once by the static constructor, but the field is neither readonly nor a property.
        /// Any code in the assembly can overwrite it later, and every reader after that sees the
        /// new value rather than the looked-up one.
        /// </summary>
        public static string InitialText;
        /// <summary>
        /// Like InitialText, this is a writable public static field filled from a single lookup in
        /// the static constructor. Nothing in this class reads it back.
        /// </summary>
        public static string FallbackText;
        /// <summary>
        /// Holds 22 ascending integers with gaps: 0 to 4, 11 to 20, 31 to 36, and 41. readonly only
        /// stops the field from being pointed at another array. Callers can still overwrite
        /// individual elements, and every later reader would see the change.
        /// </summary>
        public static readonly int[] AiCodeIndices;
        /// <summary>
        /// The runtime runs this once, on the first access to any static member, before that access
        /// goes ahead. If any Lookup call here throws, the runtime wraps the error in a
        /// TypeInitializationException. Every later use of the type then throws again, so the
        /// table, FindAi and the text fields all become unusable together. No field has an
        /// initializer, so the assignments below run exactly in the order written.
        /// </summary>
        static Gs1AppIdentifiers()
        {
            // Every lookup in this constructor passes an empty first argument and varies only the
            // integer key. The same call shape supplies each text in the table below.
            InitialText = EmbeddedStrings.Lookup("", 59532);
            // This uses a different key from InitialText, so the two fields can hold different
            // texts. Nothing here ties one to the other.
            FallbackText = EmbeddedStrings.Lookup("", 62653);
            // None of the other assignments in this constructor reads this array, so its position
            // among them has no effect on the results.
            AiCodeIndices = new int[]
                                 {
                                     0, 1, 2, 3, 4, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 31, 32, 33, 34, 35, 36, 41
                                 };
            // The constructor arguments follow the order FindAi uses when it rebuilds an entry:
            // identifier, minimum and maximum numeric length, minimum and maximum text length,
            // DataContent, DataTitle. Many rows set one pair to 0,0, such as identifier 0 with
            // 18,18,0,0 or identifier 10 with 0,0,1,20. Others fill both pairs, such as 421 with
            // 3,3,1,9. Some rows add a trailing true or an int, which selects another constructor
            // overload. The rows are not sorted numerically (30 follows 255, 703 follows 7023),
            // but FindAi scans every row, so order matters only between rows that could both
            // match. Rows 91 to 99 reuse the same lookup keys and so get identical texts.
            AiNumbers = new[]
                            {
                                new AiNumber(0, 18, 18, 0, 0, EmbeddedStrings.Lookup("", 63066), EmbeddedStrings.Lookup("", 62171), 18),
                                new AiNumber(1, 14, 14, 0, 0, EmbeddedStrings.Lookup("", 60506), EmbeddedStrings.Lookup("", 59377), 14),
                                new AiNumber(2, 14, 14, 0, 0, EmbeddedStrings.Lookup("", 62856), EmbeddedStrings.Lookup("", 62325), 14),
                                new AiNumber(10, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 59451), EmbeddedStrings.Lookup("", 60201)),
                                new AiNumber(11, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58678), EmbeddedStrings.Lookup("", 59876)),
                                new AiNumber(12, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58218), EmbeddedStrings.Lookup("", 61982)),
                                new AiNumber(13, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58898), EmbeddedStrings.Lookup("", 57469)),
                                new AiNumber(15, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61272), EmbeddedStrings.Lookup("", 61493)),
                                new AiNumber(16, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58246), EmbeddedStrings.Lookup("", 57838)),
                                new AiNumber(17, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59594), EmbeddedStrings.Lookup("", 62772)),
                                new AiNumber(20, 2, 2, 0, 0, EmbeddedStrings.Lookup("", 60601), EmbeddedStrings.Lookup("", 59136)),
                                new AiNumber(21, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 59671), EmbeddedStrings.Lookup("", 59037)),
                                new AiNumber(22, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 60162), EmbeddedStrings.Lookup("", 59140)),
                                new AiNumber(235, 0, 0, 1, 28, EmbeddedStrings.Lookup("", 63634), EmbeddedStrings.Lookup("", 61720)),
                                new AiNumber(240, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 62763), EmbeddedStrings.Lookup("", 60998)),
                                new AiNumber(241, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 63012), EmbeddedStrings.Lookup("", 60639)),
                                new AiNumber(242, 1, 6, 0, 0, EmbeddedStrings.Lookup("", 60055), EmbeddedStrings.Lookup("", 57774)),
                                new AiNumber(243, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 63156), EmbeddedStrings.Lookup("", 58067)),
                                new AiNumber(250, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 62296), EmbeddedStrings.Lookup("", 59013)),
                                new AiNumber(251, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 60111), EmbeddedStrings.Lookup("", 57729)),
                                new AiNumber(253, 13, 13, 0, 17, EmbeddedStrings.Lookup("", 61333), EmbeddedStrings.Lookup("", 58769), 13),
                                new AiNumber(254, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 62173), EmbeddedStrings.Lookup("", 60085)),
                                new AiNumber(255, 13, 25, 0, 0, EmbeddedStrings.Lookup("", 61373), EmbeddedStrings.Lookup("", 61423), 13),
                                new AiNumber(30, 1, 8, 0, 0, EmbeddedStrings.Lookup("", 60781), EmbeddedStrings.Lookup("", 63736)),
                                new AiNumber(310, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62472), EmbeddedStrings.Lookup("", 63442), true),
                                new AiNumber(311, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59861), EmbeddedStrings.Lookup("", 61800), true),
                                new AiNumber(312, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 63167), EmbeddedStrings.Lookup("", 61628), true),
                                new AiNumber(313, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59640), EmbeddedStrings.Lookup("", 59476), true),
                                new AiNumber(314, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57877), EmbeddedStrings.Lookup("", 62427), true),
                                new AiNumber(315, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57937), EmbeddedStrings.Lookup("", 60464), true),
                                new AiNumber(316, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 63454), EmbeddedStrings.Lookup("", 61985), true),
                                new AiNumber(320, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57557), EmbeddedStrings.Lookup("", 61910), true),
                                new AiNumber(321, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59035), EmbeddedStrings.Lookup("", 62985), true),
                                new AiNumber(322, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60917), EmbeddedStrings.Lookup("", 61006), true),
                                new AiNumber(323, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59314), EmbeddedStrings.Lookup("", 59195), true),
                                new AiNumber(324, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61697), EmbeddedStrings.Lookup("", 63050), true),
                                new AiNumber(325, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59168), EmbeddedStrings.Lookup("", 60253), true),
                                new AiNumber(326, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57389), EmbeddedStrings.Lookup("", 62442), true),
                                new AiNumber(327, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60505), EmbeddedStrings.Lookup("", 59392), true),
                                new AiNumber(328, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60832), EmbeddedStrings.Lookup("", 63545), true),
                                new AiNumber(329, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61980), EmbeddedStrings.Lookup("", 58308), true),
                                new AiNumber(330, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60147), EmbeddedStrings.Lookup("", 59985), true),
                                new AiNumber(331, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60874), EmbeddedStrings.Lookup("", 61111), true),
                                new AiNumber(332, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60979), EmbeddedStrings.Lookup("", 61642), true),
                                new AiNumber(333, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61617), EmbeddedStrings.Lookup("", 63544), true),
                                new AiNumber(334, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60550), EmbeddedStrings.Lookup("", 58845), true),
                                new AiNumber(335, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61760), EmbeddedStrings.Lookup("", 57431), true),
                                new AiNumber(336, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59099), EmbeddedStrings.Lookup("", 59293), true),
                                new AiNumber(337, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57944), EmbeddedStrings.Lookup("", 62551), true),
                                new AiNumber(340, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57518), EmbeddedStrings.Lookup("", 62692), true),
                                new AiNumber(341, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62453), EmbeddedStrings.Lookup("", 59122), true),
                                new AiNumber(342, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60179), EmbeddedStrings.Lookup("", 61233), true),
                                new AiNumber(343, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57813), EmbeddedStrings.Lookup("", 58540), true),
                                new AiNumber(344, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58336), EmbeddedStrings.Lookup("", 58000), true),
                                new AiNumber(345, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57435), EmbeddedStrings.Lookup("", 57853), true),
                                new AiNumber(346, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62366), EmbeddedStrings.Lookup("", 58438), true),
                                new AiNumber(347, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57989), EmbeddedStrings.Lookup("", 58014), true),
                                new AiNumber(348, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60616), EmbeddedStrings.Lookup("", 60014), true),
                                new AiNumber(349, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58835), EmbeddedStrings.Lookup("", 61725), true),
                                new AiNumber(350, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58260), EmbeddedStrings.Lookup("", 62899), true),
                                new AiNumber(351, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60120), EmbeddedStrings.Lookup("", 62448), true),
                                new AiNumber(352, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 63625), EmbeddedStrings.Lookup("", 58425), true),
                                new AiNumber(353, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60289), EmbeddedStrings.Lookup("", 59002), true),
                                new AiNumber(354, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59424), EmbeddedStrings.Lookup("", 57885), true),
                                new AiNumber(355, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62229), EmbeddedStrings.Lookup("", 58535), true),
                                new AiNumber(356, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58240), EmbeddedStrings.Lookup("", 62022), true),
                                new AiNumber(357, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61588), EmbeddedStrings.Lookup("", 61641), true),
                                new AiNumber(360, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60057), EmbeddedStrings.Lookup("", 63307), true),
                                new AiNumber(361, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60263), EmbeddedStrings.Lookup("", 62277), true),
                                new AiNumber(362, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 59732), EmbeddedStrings.Lookup("", 62367), true),
                                new AiNumber(363, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61760), EmbeddedStrings.Lookup("", 57966), true),
                                new AiNumber(364, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60447), EmbeddedStrings.Lookup("", 61608), true),
                                new AiNumber(365, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60666), EmbeddedStrings.Lookup("", 62919), true),
                                new AiNumber(366, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62646), EmbeddedStrings.Lookup("", 58335), true),
                                new AiNumber(367, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62196), EmbeddedStrings.Lookup("", 61122), true),
                                new AiNumber(368, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58092), EmbeddedStrings.Lookup("", 58139), true),
                                new AiNumber(369, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 58103), EmbeddedStrings.Lookup("", 61816), true),
                                new AiNumber(37, 1, 8, 0, 0, EmbeddedStrings.Lookup("", 63272), EmbeddedStrings.Lookup("", 62198)),
                                new AiNumber(390, 1, 15, 0, 0, EmbeddedStrings.Lookup("", 60682), EmbeddedStrings.Lookup("", 61460), true),
                                new AiNumber(391, 4, 18, 0, 0, EmbeddedStrings.Lookup("", 62531), EmbeddedStrings.Lookup("", 61460), true),
                                new AiNumber(392, 1, 15, 0, 0, EmbeddedStrings.Lookup("", 61892), EmbeddedStrings.Lookup("", 59062), true),
                                new AiNumber(393, 4, 18, 0, 0, EmbeddedStrings.Lookup("", 59202), EmbeddedStrings.Lookup("", 59062), true),
                                new AiNumber(394, 4, 4, 0, 0, EmbeddedStrings.Lookup("", 59341), EmbeddedStrings.Lookup("", 59971), true),
                                new AiNumber(395, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 60868), EmbeddedStrings.Lookup("", 58074), true),
                                new AiNumber(400, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 59272), EmbeddedStrings.Lookup("", 59452)),
                                new AiNumber(401, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 63603), EmbeddedStrings.Lookup("", 61789)),
                                new AiNumber(402, 17, 17, 0, 0, EmbeddedStrings.Lookup("", 62404), EmbeddedStrings.Lookup("", 62686), 17),
                                new AiNumber(403, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 58423), EmbeddedStrings.Lookup("", 58889)),
                                new AiNumber(410, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 63711), EmbeddedStrings.Lookup("", 60745), 13),
                                new AiNumber(411, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 57481), EmbeddedStrings.Lookup("", 59291), 13),
                                new AiNumber(412, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 58183), EmbeddedStrings.Lookup("", 62579), 13),
                                new AiNumber(413, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 60101), EmbeddedStrings.Lookup("", 62924), 13),
                                new AiNumber(414, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 60647), EmbeddedStrings.Lookup("", 58126), 13),
                                new AiNumber(415, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 60497), EmbeddedStrings.Lookup("", 60490), 13),
                                new AiNumber(416, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 58665), EmbeddedStrings.Lookup("", 60294), 13),
                                new AiNumber(417, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 58419), EmbeddedStrings.Lookup("", 57434), 13),
                                new AiNumber(420, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 58061), EmbeddedStrings.Lookup("", 62944)),
                                new AiNumber(421, 3, 3, 1, 9, EmbeddedStrings.Lookup("", 63068), EmbeddedStrings.Lookup("", 62944)),
                                new AiNumber(422, 3, 3, 0, 0, EmbeddedStrings.Lookup("", 63039), EmbeddedStrings.Lookup("", 62528)),
                                new AiNumber(423, 3, 15, 0, 0, EmbeddedStrings.Lookup("", 63562), EmbeddedStrings.Lookup("", 60557)),
                                new AiNumber(424, 3, 3, 0, 0, EmbeddedStrings.Lookup("", 63425), EmbeddedStrings.Lookup("", 57886)),
                                new AiNumber(425, 3, 15, 0, 0, EmbeddedStrings.Lookup("", 58655), EmbeddedStrings.Lookup("", 59285)),
                                new AiNumber(426, 3, 3, 0, 0, EmbeddedStrings.Lookup("", 60445), EmbeddedStrings.Lookup("", 58874)),
                                new AiNumber(427, 0, 0, 1, 3, EmbeddedStrings.Lookup("", 59285), EmbeddedStrings.Lookup("", 62591)),
                                new AiNumber(4300, 0, 0, 1, 35, EmbeddedStrings.Lookup("", 58477), EmbeddedStrings.Lookup("", 59133)),
                                new AiNumber(4301, 0, 0, 1, 35, EmbeddedStrings.Lookup("", 57881), EmbeddedStrings.Lookup("", 63308)),
                                new AiNumber(4302, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 57551), EmbeddedStrings.Lookup("", 62417)),
                                new AiNumber(4303, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 59840), EmbeddedStrings.Lookup("", 58377)),
                                new AiNumber(4304, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 58860), EmbeddedStrings.Lookup("", 58064)),
                                new AiNumber(4305, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 61879), EmbeddedStrings.Lookup("", 60745)),
                                new AiNumber(4306, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 59179), EmbeddedStrings.Lookup("", 58953)),
                                new AiNumber(4307, 0, 0, 2, 2, EmbeddedStrings.Lookup("", 58226), EmbeddedStrings.Lookup("", 62245)),
                                new AiNumber(4308, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 59170), EmbeddedStrings.Lookup("", 58967)),
                                new AiNumber(4310, 0, 0, 1, 35, EmbeddedStrings.Lookup("", 57760), EmbeddedStrings.Lookup("", 59706)),
                                new AiNumber(4311, 0, 0, 1, 35, EmbeddedStrings.Lookup("", 63627), EmbeddedStrings.Lookup("", 63593)),
                                new AiNumber(4312, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 59212), EmbeddedStrings.Lookup("", 58972)),
                                new AiNumber(4313, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 57573), EmbeddedStrings.Lookup("", 59406)),
                                new AiNumber(4314, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 58211), EmbeddedStrings.Lookup("", 61664)),
                                new AiNumber(4315, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 60533), EmbeddedStrings.Lookup("", 58262)),
                                new AiNumber(4316, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 62676), EmbeddedStrings.Lookup("", 59660)),
                                new AiNumber(4317, 0, 0, 2, 2, EmbeddedStrings.Lookup("", 58532), EmbeddedStrings.Lookup("", 60765)),
                                new AiNumber(4318, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 63273), EmbeddedStrings.Lookup("", 60590)),
                                new AiNumber(4319, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 57402), EmbeddedStrings.Lookup("", 59955)),
                                new AiNumber(4320, 0, 0, 1, 35, EmbeddedStrings.Lookup("", 62372), EmbeddedStrings.Lookup("", 61631)),
                                new AiNumber(4321, 1, 1, 0, 0, EmbeddedStrings.Lookup("", 59358), EmbeddedStrings.Lookup("", 58160)),
                                new AiNumber(4322, 1, 1, 0, 0, EmbeddedStrings.Lookup("", 61418), EmbeddedStrings.Lookup("", 62357)),
                                new AiNumber(4323, 1, 1, 0, 0, EmbeddedStrings.Lookup("", 57732), EmbeddedStrings.Lookup("", 57600)),
                                new AiNumber(4324, 10, 10, 0, 0, EmbeddedStrings.Lookup("", 63209), EmbeddedStrings.Lookup("", 59114)),
                                new AiNumber(4325, 10, 10, 0, 0, EmbeddedStrings.Lookup("", 60708), EmbeddedStrings.Lookup("", 57859)),
                                new AiNumber(4326, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 62832), EmbeddedStrings.Lookup("", 60517)),
                                new AiNumber(7001, 13, 13, 0, 0, EmbeddedStrings.Lookup("", 59064), EmbeddedStrings.Lookup("", 63261)),
                                new AiNumber(7002, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 60917), EmbeddedStrings.Lookup("", 61629)),
                                new AiNumber(7003, 10, 10, 0, 0, EmbeddedStrings.Lookup("", 62642), EmbeddedStrings.Lookup("", 57662)),
                                new AiNumber(7004, 1, 4, 0, 0, EmbeddedStrings.Lookup("", 59632), EmbeddedStrings.Lookup("", 60042)),
                                new AiNumber(7005, 0, 0, 1, 12, EmbeddedStrings.Lookup("", 59768), EmbeddedStrings.Lookup("", 60922)),
                                new AiNumber(7006, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57870), EmbeddedStrings.Lookup("", 61272)),
                                new AiNumber(7007, 6, 12, 0, 0, EmbeddedStrings.Lookup("", 57547), EmbeddedStrings.Lookup("", 61496)),
                                new AiNumber(7008, 0, 0, 1, 3, EmbeddedStrings.Lookup("", 57563), EmbeddedStrings.Lookup("", 58019)),
                                new AiNumber(7009, 0, 0, 1, 10, EmbeddedStrings.Lookup("", 57826), EmbeddedStrings.Lookup("", 60512)),
                                new AiNumber(7010, 0, 0, 1, 2, EmbeddedStrings.Lookup("", 61237), EmbeddedStrings.Lookup("", 62429)),
                                new AiNumber(7020, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 62748), EmbeddedStrings.Lookup("", 60571)),
                                new AiNumber(7021, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 58122), EmbeddedStrings.Lookup("", 58358)),
                                new AiNumber(7022, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 57835), EmbeddedStrings.Lookup("", 61708)),
                                new AiNumber(7023, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 63557), EmbeddedStrings.Lookup("", 63707)),
                                new AiNumber(703, 3, 3, 1, 27, EmbeddedStrings.Lookup("", 63087), EmbeddedStrings.Lookup("", 60844), true),
                                new AiNumber(7040, 1, 1, 3, 3, EmbeddedStrings.Lookup("", 59765), EmbeddedStrings.Lookup("", 58020)),
                                new AiNumber(710, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 60172), EmbeddedStrings.Lookup("", 61009)),
                                new AiNumber(711, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 59689), EmbeddedStrings.Lookup("", 58267)),
                                new AiNumber(712, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 57982), EmbeddedStrings.Lookup("", 58334)),
                                new AiNumber(713, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 62096), EmbeddedStrings.Lookup("", 60325)),
                                new AiNumber(714, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 61566), EmbeddedStrings.Lookup("", 59075)),
                                new AiNumber(715, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 63526), EmbeddedStrings.Lookup("", 61805)),
                                new AiNumber(723, 0, 0, 2, 30, EmbeddedStrings.Lookup("", 57420), EmbeddedStrings.Lookup("", 60431), true),
                                new AiNumber(7240, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 59018), EmbeddedStrings.Lookup("", 63370)),
                                new AiNumber(8001, 14, 14, 0, 0, EmbeddedStrings.Lookup("", 58533), EmbeddedStrings.Lookup("", 63583)),
                                new AiNumber(8002, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 62775), EmbeddedStrings.Lookup("", 60464)),
                                new AiNumber(8003, 14, 14, 0, 16, EmbeddedStrings.Lookup("", 62695), EmbeddedStrings.Lookup("", 59726), 14),
                                new AiNumber(8004, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 59693), EmbeddedStrings.Lookup("", 58709)),
                                new AiNumber(8005, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 61005), EmbeddedStrings.Lookup("", 60057)),
                                new AiNumber(8006, 18, 18, 0, 0, EmbeddedStrings.Lookup("", 59687), EmbeddedStrings.Lookup("", 59719)),
                                new AiNumber(8007, 0, 0, 1, 34, EmbeddedStrings.Lookup("", 58060), EmbeddedStrings.Lookup("", 63669)),
                                new AiNumber(8008, 8, 12, 0, 0, EmbeddedStrings.Lookup("", 60382), EmbeddedStrings.Lookup("", 58103)),
                                new AiNumber(8009, 0, 0, 1, 50, EmbeddedStrings.Lookup("", 59812), EmbeddedStrings.Lookup("", 59313)),
                                new AiNumber(8010, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 58243), EmbeddedStrings.Lookup("", 60967)),
                                new AiNumber(8011, 1, 12, 0, 0, EmbeddedStrings.Lookup("", 57964), EmbeddedStrings.Lookup("", 59560)),
                                new AiNumber(8012, 0, 0, 1, 20, EmbeddedStrings.Lookup("", 58652), EmbeddedStrings.Lookup("", 61787)),
                                new AiNumber(8013, 0, 0, 1, 25, EmbeddedStrings.Lookup("", 61435), EmbeddedStrings.Lookup("", 60669)),
                                new AiNumber(8017, 18, 18, 0, 0, EmbeddedStrings.Lookup("", 59090), EmbeddedStrings.Lookup("", 58191), 18),
                                new AiNumber(8018, 18, 18, 0, 0, EmbeddedStrings.Lookup("", 57997), EmbeddedStrings.Lookup("", 62430), 18),
                                new AiNumber(8019, 1, 10, 0, 0, EmbeddedStrings.Lookup("", 61897), EmbeddedStrings.Lookup("", 61397)),
                                new AiNumber(8020, 0, 0, 1, 25, EmbeddedStrings.Lookup("", 57523), EmbeddedStrings.Lookup("", 60567)),
                                new AiNumber(8026, 18, 18, 0, 0, EmbeddedStrings.Lookup("", 58914), EmbeddedStrings.Lookup("", 60898)),
                                new AiNumber(8100, 6, 6, 0, 0, EmbeddedStrings.Lookup("", 57387), EmbeddedStrings.Lookup("", 58456)),
                                new AiNumber(8101, 10, 10, 0, 0, EmbeddedStrings.Lookup("", 57387), EmbeddedStrings.Lookup("", 58456)),
                                new AiNumber(8102, 2, 2, 0, 0, EmbeddedStrings.Lookup("", 57387), EmbeddedStrings.Lookup("", 58456)),
                                new AiNumber(8110, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 61658), EmbeddedStrings.Lookup("", 58456)),
                                new AiNumber(8111, 4, 4, 0, 0, EmbeddedStrings.Lookup("", 62947), EmbeddedStrings.Lookup("", 62604)),
                                new AiNumber(8112, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 61072), EmbeddedStrings.Lookup("", 58456)),
                                new AiNumber(8200, 0, 0, 1, 70, EmbeddedStrings.Lookup("", 57678), EmbeddedStrings.Lookup("", 57774)),
                                new AiNumber(90, 0, 0, 1, 30, EmbeddedStrings.Lookup("", 60358), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(91, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(92, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(93, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(94, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(95, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(96, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(97, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(98, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306)),
                                new AiNumber(99, 0, 0, 1, 90, EmbeddedStrings.Lookup("", 60031), EmbeddedStrings.Lookup("", 60306))
                            };
        }

        /// <summary>
        /// Returns the entry that fits the query identifier i, or null when none does. The search
        /// is a plain linear scan with no index, so its cost grows with the table. For each row it
        /// tries an exact match first and then the dropped-last-digit match. The first row in
        /// declaration order that passes either test decides the result.
        /// </summary>
        public static AiNumber? FindAi(int i)
        {
            // Both tests run on one row before the next row is looked at. An exact match further
            // down therefore cannot override a derived match found on an earlier row, and the
            // reverse also holds.
            foreach (AiNumber aiNumber in AiNumbers)
            {
                // Exact matches are accepted only from rows whose AddDigitToAi is false, and such
                // a row is returned as stored rather than rebuilt. A flagged row is never returned
                // for its own bare identifier. For example, if the 310 row is flagged, FindAi(310)
                // fails this test on the flag. It then fails the next test because 310 is not
                // above 1000, so the scan moves on. With no other 310 row, the call ends in null.
                if ((aiNumber.ApplicationIdentifier == i) && !aiNumber.AddDigitToAi)
                {
                    // This returns the table's own entry. Any caller that changes the returned
                    // value is working on whatever the table holds for that row.
                    return aiNumber;
                }
                // Integer division drops the last digit of i: for i = 3103, i / 10 is 310, so a
                // flagged 310 row matches. The test is strictly greater than 1000, so i = 1000
                // never takes this path. Any larger value qualifies, including five-digit ones:
                // 31035 / 10 is 3103, which matches only if a flagged row has identifier 3103.
                // Negative and small queries always fail this test.
                if ((aiNumber.AddDigitToAi) && (i > 1000) && (aiNumber.ApplicationIdentifier == (i / 10)))
                {
                    // The rebuilt entry keeps the full query as its identifier. The caller
                    // therefore gets 3103 back, not 310, and the extra last digit can still be
                    // read from it.
                    int ai = i;
                    int minLengthNumeric = aiNumber.MinLengthNumeric;
                    int maxLengthNumeric = aiNumber.MaxLengthNumeric;
                    int minLengthText = aiNumber.MinLengthText;
                    int maxLengthText = aiNumber.MaxLengthText;
                    string dataContent = aiNumber.DataContent;
                    string dataTitle = aiNumber.DataTitle;
                    // A new object is built with the seven-argument constructor, copying the four
                    // limits and both texts from the matched row. No trailing argument is passed,
                    // so whatever the stored row received through its overload is not passed here.
                    // For i = 3103 matching a flagged 310 row, the result has identifier 3103,
                    // limits 6, 6, 0, 0 and the 310 row's two texts. Each call builds a separate
                    // object.
                    return new AiNumber(ai, minLengthNumeric, maxLengthNumeric, minLengthText, maxLengthText,
                                        dataContent, dataTitle);
                }
            }
            // The scan reaches this point only when no row passes either test. That includes
            // negative queries, numbers absent from the table, and flagged identifiers asked for
            // without an extra digit. Callers must handle the null.
            return null;
        }

        /// <summary>
        /// Filled only by the static constructor and read only by FindAi. Because it is private and
        /// readonly, no outside code can replace the array or reach its elements, and nothing in
        /// this class writes to it after construction.
        /// </summary>
        private static readonly AiNumber[] AiNumbers;
    }
}

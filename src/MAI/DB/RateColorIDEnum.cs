namespace CardMaker.MAI.DB
{
    /// <summary>
    /// The rating each colour starts at, in rising order (MAIUserData.getRatingColorID takes the
    /// last colour whose rate the rating reaches).
    /// </summary>
    public static class RateColorIDEnum
    {
        private static readonly int[] rates =
        {
            0,      // White1
            1000,   // Blue1
            2000,   // Green1
            3000,   // Yellow1
            4000,   // Red1
            5000,   // Purple1
            6000,   // Copper1
            7000,   // Silver1
            8000,   // Gold1
            9000,   // Platinum1
            10000,  // Rainbow1
        };

        public static bool IsValid(RateColorID self) { return self >= RateColorID.Begin && self < RateColorID.End; }

        /// 範囲外なら0
        public static int GetRate(RateColorID self) { return IsValid(self) ? rates[(int)self] : 0; }
    }
}

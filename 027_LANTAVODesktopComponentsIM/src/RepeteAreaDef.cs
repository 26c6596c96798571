namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Remote repeater areas, as RepeaterSelect numbers them: each of these belongs to one service region.
    /// </summary>
    public static class RepeteAreaDef
    {
        /// <summary>TW</summary>
        public const int Chinese = 0;

        /// <summary>VN</summary>
        public const int SouthEastAsia = 3;

        /// <summary>MY</summary>
        public const int Malaysia = 4;

        /// <summary>TH</summary>
        public const int Thailand = 5;
    }
}

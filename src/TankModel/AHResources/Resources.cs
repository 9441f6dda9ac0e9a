namespace AHResources
{
    /// <summary>
    /// The messages that the model reports
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// {0} receives the initial liquid height from InitWettedArea.
        /// </summary>
        public const string InitialLiquidHeightTooLarge = "The initial liquid height ({0} m) is above the vessel height.";
        public const string WettedAreaCalcFailed = "The wetted area could not be calculated.";
    }
}

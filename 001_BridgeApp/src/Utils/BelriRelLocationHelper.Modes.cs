namespace BridgeApp.Utils
{
    /// <summary>
    /// Helper Class to support the process of identifying the Belrirel Location
    /// </summary>
    public static partial class BelriRelLocationHelper
    {
        #region fields
        /// <summary>
        /// Modes of a Belrirel location
        /// </summary>
        public enum BelriRelModes { VALUE_OFFICE,VALUE_CIRCADIAN }
        #endregion
    }
}

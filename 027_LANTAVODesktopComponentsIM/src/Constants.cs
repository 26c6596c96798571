namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Response codes the chat controls compare against.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Success code of the IM consume and chat services.
        /// </summary>
        public const string STR_200 = "200";

        /// <summary>
        /// Success code of the user service.
        /// </summary>
        public const string STR_ZERO = "0";
    }
}

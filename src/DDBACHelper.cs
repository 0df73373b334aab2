using DDBAC.Net.FinTS;


namespace Lannetra.Components.EBanking
{
    /// <summary>
    /// Class for sending DDBAC.Net orders
    /// </summary>
    internal class DDBACHelper
    {
        /// <summary>
        /// Sends the order to the bank and returns whether the bank accepted it. owner is the
        /// window that would own the bank's prompts; callers without one pass null.
        /// </summary>
        internal static bool ExecuteOrder(object owner, FinTSOrder order)
        {
            return order.Execute();
        }
    }
}

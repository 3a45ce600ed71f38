using System.Collections.Generic;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// Who may be named by a roast. The roast is accepted when it is the local player's own,
    /// or when its name matches one of the given sender names exactly.
    /// </summary>
    internal static class RoastSender
    {
        /// <summary>
        /// The local player's own roast skips the name check. Others need an exact, case-sensitive
        /// ordinal match. Empty senders are ignored, and an empty roast name is refused.
        /// </summary>
        public static bool Accept(bool mine, string roastName, IEnumerable<string> senderNames)
        {
            if (mine)
            {
                return true;
            }
            if (string.IsNullOrEmpty(roastName) || senderNames == null)
            {
                return false;
            }
            foreach (string sender in senderNames)
            {
                if (!string.IsNullOrEmpty(sender) && string.Equals(sender, roastName, System.StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

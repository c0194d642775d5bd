using System;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// A contact of the signed-in user's list.
    /// </summary>
    public class MSNContact
    {
        public String FriendlyName { get; internal set; }
    }
}

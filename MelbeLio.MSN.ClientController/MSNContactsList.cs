using System;
using System.Collections.Generic;

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// The signed-in user's contacts keyed by e-mail, and group names keyed by group id.
    /// </summary>
    public class MSNContactsList
    {
        public Dictionary<String, MSNContact> Contacts { get; } = new Dictionary<String, MSNContact>();
        internal Dictionary<String, String> Groups { get; } = new Dictionary<String, String>();
    }
}

namespace MelbeLio.MSN.ClientController
{
    /// <summary>
    /// Keeps one switchboard per set of contacts and reports when one is created or re-created.
    /// </summary>
    public class MSNSwitchboardController
    {
        public event MSNEventDelegates.SwitchboardCreated SwitchboardCreated;
        public event MSNEventDelegates.SwitchboardReCreated SwitchboardReCreated;

        MSNController controller;

        internal MSNSwitchboardController(MSNController controller)
        {
            this.controller = controller;
        }
    }
}

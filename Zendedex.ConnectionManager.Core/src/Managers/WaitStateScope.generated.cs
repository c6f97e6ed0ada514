/*
 * Gives each scope a fixed identity and a wait flag that any holder of the object may set; the
 * flag starts false, the default for a bool field.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    using System;
    internal class WaitStateScope : Zendedex.ConnectionManager.Core.Managers.IWaitStateScope
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string id;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isInWaitState;

        public WaitStateScope()
        {
            // Id is set once here in the hyphenated 36-character GUID form, and its private setter
            // keeps outside code from changing it.
            this.Id = Guid.NewGuid().ToString() ;
        }
        public string Id
        {
            get
            {
                return id ;
            }
            private set
            {
                id = value ;
            }
        }
        public bool IsInWaitState
        {
            get
            {
                return isInWaitState ;
            }

            set
            {
                isInWaitState = value ;
            }
        }
    }
}

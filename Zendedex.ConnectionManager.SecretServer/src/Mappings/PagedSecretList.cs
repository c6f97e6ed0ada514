/*
 * Holds the paging state for a list of secrets that is loaded in pieces: the items gathered so
 * far, an offset, a total, a flag for whether everything has been loaded, the time the object was
 * made, and a lock. The class has no logic of its own. Every property simply reads or replaces its
 * field, so callers alone keep Offset, Total, Items and LoadedAllItems consistent with one
 * another. The SemaphoreSlim is created with an initial and maximum count of 1, which lets it
 * serve as a mutual-exclusion lock that can also be awaited asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zendedex.ConnectionManager.Common.Models;


namespace Mappings
{
    /// <summary>
    /// No member checks its values, so a negative Offset or an Offset larger than Total is stored
    /// as given.
    /// </summary>
    internal sealed class PagedSecretList
    {
        /// <summary>
        /// Hiding the backing fields from the debugger means only the properties appear, so each
        /// value shows once.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int offset;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool loadedAllItems;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int total;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<SecretServerSecret> items = new List<SecretServerSecret>();
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private DateTime creationTime = DateTime.Now;
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private SemaphoreSlim syncObject = new SemaphoreSlim(1, 1);
        public List<SecretServerSecret> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
        public DateTime CreationTime
        {
            get
            {
                return creationTime;
            }
            set
            {
                creationTime = value;
            }
        }
        public SemaphoreSlim SyncObject
        {
            get
            {
                return syncObject;
            }
            set
            {
                syncObject = value;
            }
        }
        public int Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }
        public bool LoadedAllItems
        {
            get
            {
                return loadedAllItems;
            }
            set
            {
                loadedAllItems = value;
            }
        }
        public int Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
            }
        }
    }
}

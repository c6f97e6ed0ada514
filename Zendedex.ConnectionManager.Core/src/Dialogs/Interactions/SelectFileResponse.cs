using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Returned when a user selects one or more files in a select file response
    /// </summary>
    public class SelectFileResponse : DialogResultResponse
    {
        public SelectFileResponse()
        {

        }
        /// <summary>
        /// Holds one path unless multiple selection was allowed, and may be null or empty when
        /// nothing was chosen.
        /// </summary>
        public List<string> Files { get; set; }
    }
}

using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Used by the initialization of the application to determine what mode the app should run in
    /// </summary>
    public class SelectApplicationModeResponse : DialogResultResponse
    {
        public SelectApplicationModeResponse()
        {

        }

        public ApplicationMode ApplicationMode { get; set; }
        public DataFormatType StorageMode { get; set; }
        public string DataFolder { get; set; }
        /// <summary>
        /// StorageMode and DataFolder describe where the chosen mode keeps its data; Copy is only a
        /// flag here, acted on by whoever reads this response.
        /// </summary>
        public bool Copy { get; set; }
    }
}

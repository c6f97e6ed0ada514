/*
 * Base response holding one boolean result, which the other responses here extend.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class DialogResultResponse
    {
        public bool Result { get; set; }
    }
}

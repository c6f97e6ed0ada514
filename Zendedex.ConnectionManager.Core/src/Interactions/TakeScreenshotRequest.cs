/*
 * Carries a screenshot typed only as object, so the handler must cast it.
 */
namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class TakeScreenshotRequest
    {
        public object Screenshot { get; set; }
    }
}

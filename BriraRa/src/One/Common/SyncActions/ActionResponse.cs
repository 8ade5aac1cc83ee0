/*
 * Result records for sync actions: a shared base carries the action id, status and error details,
 * and two subclasses add binary or text data.
 */
namespace One.Common.SyncActions
{
    public abstract class ActionResponse
    {
        public string ActionId { get; set; }
        public string Status { get; set; }
        public string ErrorType { get; set; }
        public string Error { get; set; }
    }

    public class ActionResponseBinary : ActionResponse
    {
        public byte[] Data { get; set; }
    }

    public class ActionResponseText : ActionResponse
    {
        public string Data { get; set; }
    }
}

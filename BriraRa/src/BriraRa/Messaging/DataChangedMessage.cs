/*
 * Message keyed "data::changed." plus a data id. The constructor is private, so outside this class
 * only the shared "attiv" instance is available.
 */
namespace BriraRa.Messaging
{
	public class DataChangedMessage : MessageBase
	{
		public static readonly DataChangedMessage AttivDataChangedMessage = new DataChangedMessage("attiv");

		private DataChangedMessage(string dataId)
		{
			DataId = dataId;
		}

		public string DataId { get; private set; }

		protected override string SerializeToString()
		{
			return string.Format("data::changed.{0}", DataId);
		}
	}
}

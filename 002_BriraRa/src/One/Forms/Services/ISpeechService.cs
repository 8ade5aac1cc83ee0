using System.ComponentModel;
using System.Threading.Tasks;

namespace One.Forms.Services
{
	public enum SpeechServiceStatus
	{
		Disabled,
		Initializing,
		Initialized,
		Listening,
		WaitingCommand,
	}

	/// <summary>
	/// Voice commands: Status changes are raised through PropertyChanged.
	/// </summary>
	public interface ISpeechService : INotifyPropertyChanged
	{
		SpeechServiceStatus Status { get; }

		Task Setup();
		Task Start();
		Task Stop();

		void RegisterCommand(SpeechCommand command);
		bool UnregisterCommand(SpeechCommand command);
	}
}

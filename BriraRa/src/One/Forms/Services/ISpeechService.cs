using System.ComponentModel;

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
    }
}

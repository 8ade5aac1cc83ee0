using System;

namespace One.UI
{
	/// <summary>
	/// A page that hosts widgets and tells them, by a text message, what happens to it
	/// ("Appearing", "Disappearing").
	/// </summary>
	public interface IWidgetContainer
	{
		bool IsVisible { get; }

		event EventHandler<ContainerMessageEventArgs> ContainerMessage;
	}

	/// <summary>
	/// A view shown in a widget container: Setup when it is placed there, Cleanup when it is removed.
	/// </summary>
	public interface IWidget
	{
		void Setup(IWidgetContainer container);

		void Cleanup(IWidgetContainer container);
	}

	public class ContainerMessageEventArgs : EventArgs
	{
		public ContainerMessageEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}
}

// Stand-in for Xamarin.CommunityToolkit's TouchEffect: the attached properties that the XAML sets on a view (the
// XAML compiler looks for their Get accessors), and the touch that runs its command: Tap runs Command (the host
// program calls it for a touch on the view). Nothing is drawn and no touch is held, so the animation, hover and
// long-press settings are only kept.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressDurationProperty =
            BindableProperty.CreateAttached("LongPressDuration", typeof(int), typeof(TouchEffect), 500);

        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public static readonly BindableProperty HoveredBackgroundColorProperty =
            BindableProperty.CreateAttached("HoveredBackgroundColor", typeof(Color), typeof(TouchEffect), Color.Default);

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);

        /// <summary>
        /// Milliseconds that a touch lasts to count as a long press.
        /// </summary>
        public static int GetLongPressDuration(BindableObject bindable) => (int)bindable.GetValue(LongPressDurationProperty);

        public static bool GetNativeAnimation(BindableObject bindable) => (bool)bindable.GetValue(NativeAnimationProperty);

        public static Color GetHoveredBackgroundColor(BindableObject bindable) => (Color)bindable.GetValue(HoveredBackgroundColorProperty);

        /// <summary>
        /// A short touch on the view: runs its Command with its CommandParameter when the command can run.
        /// </summary>
        public static void Tap(BindableObject bindable)
        {
            var command = GetCommand(bindable);
            var parameter = GetCommandParameter(bindable);
            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
        }
    }
}

// Stand-in for Xamarin.CommunityToolkit's TouchEffect: the attached properties that the XAML sets on a view, and
// the touches that run its commands: Tap runs Command, LongPress runs LongPressCommand (the host program or a
// test calls them for a touch on the view). Nothing is drawn, so the animation and hover settings are only kept.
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

        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);

        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable.GetValue(LongPressCommandParameterProperty);

        public static void SetLongPressCommandParameter(BindableObject bindable, object value) => bindable.SetValue(LongPressCommandParameterProperty, value);

        /// <summary>
        /// Milliseconds that a touch lasts to count as a long press.
        /// </summary>
        public static int GetLongPressDuration(BindableObject bindable) => (int)bindable.GetValue(LongPressDurationProperty);

        public static void SetLongPressDuration(BindableObject bindable, int value) => bindable.SetValue(LongPressDurationProperty, value);

        public static bool GetNativeAnimation(BindableObject bindable) => (bool)bindable.GetValue(NativeAnimationProperty);

        public static void SetNativeAnimation(BindableObject bindable, bool value) => bindable.SetValue(NativeAnimationProperty, value);

        public static Color GetHoveredBackgroundColor(BindableObject bindable) => (Color)bindable.GetValue(HoveredBackgroundColorProperty);

        public static void SetHoveredBackgroundColor(BindableObject bindable, Color value) => bindable.SetValue(HoveredBackgroundColorProperty, value);

        /// <summary>
        /// A short touch on the view: runs its Command with its CommandParameter when the command can run.
        /// </summary>
        public static void Tap(BindableObject bindable)
        {
            Execute(GetCommand(bindable), GetCommandParameter(bindable));
        }

        /// <summary>
        /// A touch held for LongPressDuration: runs the LongPressCommand with its parameter when it can run.
        /// </summary>
        public static void LongPress(BindableObject bindable)
        {
            Execute(GetLongPressCommand(bindable), GetLongPressCommandParameter(bindable));
        }

        static void Execute(ICommand command, object parameter)
        {
            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
        }
    }
}

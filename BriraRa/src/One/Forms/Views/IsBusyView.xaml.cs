/*
 * Shows a busy overlay whose visibility follows the IsBusy flag of the ViewModel set as binding
 * context. Its label follows either the Text property or the view model's IsBusyText. Whenever a
 * new ViewModel becomes the binding context, the PropertyChanged subscription moves to it. With
 * deferred show on, each IsBusy=true starts a background wait of about 1.2 s before showing the
 * view, and each IsBusy=false lowers a shared counter. When that counter reaches zero, the pending
 * wait is cancelled and the view is hidden. Without deferral, the view is raised above its
 * siblings and its visibility set directly on the main thread.
 */
using One.ViewModels;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IsBusyView : ContentView
    {
        private ViewModel currentViewModel;
        /// <summary>
        /// Counts true notifications not yet matched by false ones in deferred mode. For example,
        /// two trues then one false leave 1, so the view is not hidden.
        /// </summary>
        private int isVisibleCounter = 0;
        /// <summary>
        /// Belongs to the pending delayed show. It is replaced on each schedule and cleared when
        /// the counter reaches zero.
        /// </summary>
        private CancellationTokenSource tokenSource = null;
        private object lockObject = new object();
        private bool deferredShow = true;

        public IsBusyView()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(IsBusyView), "", BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a bindable property. It is read on every IsBusy change, so
        /// changing it affects the next change only.
        /// </summary>
        public bool DeferredShow
        {
            get { return deferredShow; }
            set { deferredShow = value; }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Text):
                    labelText.Text = Text;
                    break;
            }

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ViewModel vm)
            {
                // Unsubscribing keeps the previous view model's changes from reaching this view.
                if (currentViewModel != null)
                    currentViewModel.PropertyChanged -= ViewModel_PropertyChanged;

                currentViewModel = vm;

                // The initial state is applied at once, without the deferral.
                this.IsVisible = currentViewModel?.IsBusy == true;
                vm.PropertyChanged += ViewModel_PropertyChanged;
            }
            else
            {
                // Any non-ViewModel context hides the view, and the earlier view model and its
                // subscription are left in place.
                this.IsVisible = false;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (currentViewModel == null)
                return;

            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsBusy):

                    if (deferredShow)
                    {
                        if (currentViewModel.IsBusy)
                        {
                            // This runs on the thread that raised the event; the lock inside
                            // guards the counter and the token source.
                            ScheduleShowTimer();
                        }
                        else
                        {
                            // Hiding and the counter decrement are marshalled to the main thread,
                            // whatever thread raised the event.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ResetIsVisible();
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (this.Parent is Layout parentLayout)
                            {
                                // Moves the view to the end of the parent's children so it draws
                                // above the page content.
                                parentLayout.RaiseChild(this);
                            }

                            this.IsVisible = currentViewModel.IsBusy;
                        });
                    }

                    break;

                case nameof(ViewModel.IsBusyText):

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        labelText.Text = currentViewModel.IsBusyText;
                    });
                    break;

            }
        }

        private void ResetIsVisible()
        {
            lock (lockObject)
            {
                isVisibleCounter--;
                // Using <= also covers a false that arrives with no prior true: the counter goes
                // to -1, the view hides, and the counter is reset to 0.
                if (isVisibleCounter <= 0)
                {
                    if (tokenSource != null)
                    {
                        tokenSource.Cancel();
                        tokenSource.Dispose();
                        tokenSource = null;
                    }

                    this.IsVisible = false;
                    isVisibleCounter = 0;
                }
            }
        }

        private void ScheduleShowTimer()
        {
            lock (lockObject)
            {
                // A new true cancels the previous pending show and restarts the full delay.
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                    tokenSource.Dispose();
                    tokenSource = null;
                }

                isVisibleCounter++;

                tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;

                Task.Run(async () =>
                {
                    try
                    {
                        int counter = 0;
                        // Three 400 ms waits give about 1.2 s. Because the token is checked on
                        // each pass, a cancellation stops the wait within about 400 ms.
                        while(counter < 3)
                        {
                            counter++;

                            if (token.IsCancellationRequested)
                                break;

                            await Task.Delay(400);
                        }
                        
                        // Shows only if the view is still busy and this schedule was not
                        // superseded or cancelled.
                        if (isVisibleCounter > 0 && !token.IsCancellationRequested)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                // Checked again on the main thread, because a false may have been
                                // handled between the check above and this dispatch.
                                if (isVisibleCounter > 0)
                                {
                                    this.IsVisible = true;
                                }
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Task cancelled
                    }
                }, token);
            }
        }


    }
}

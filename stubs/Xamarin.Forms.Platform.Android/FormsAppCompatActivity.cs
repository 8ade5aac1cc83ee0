// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: it loads the Forms application, passes
// the activity's lifecycle on to it (start, resume, sleep), handles the back button as Forms on Android does,
// and sends Appearing / Disappearing to the pages as they come on and off the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;
        bool stopped;
        IReadOnlyList<Page> shown = Array.Empty<Page>();
        int updatePosted;
        Thread watch;

        /// <summary>The layouts the renderers inflate for tabs and the toolbar; no renderer runs here.</summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            FormsDialog.Subscribe(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
                application?.SendStart();
            else if (stopped)
                application?.SendResume();
            started = true;
            stopped = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            UpdateAppearing();
            // A thread rather than a timer: the host counts the app's timers to know whether it waits for something.
            if (watch == null)
            {
                Thread thread = null;
                thread = watch = new Thread(() =>
                {
                    while (watch == thread)
                    {
                        Thread.Sleep(100);
                        Watch();
                    }
                }) { IsBackground = true, Name = "pages" };
                thread.Start();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            watch = null;
            base.OnDestroy();
        }

        /// <summary>An open drawer closes; else the page on top handles back; else a modal page is closed; else the activity's own back.</summary>
        public override void OnBackPressed()
        {
            var mainPage = application?.MainPage;
            var modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            var root = modal ?? mainPage;
            if (root is MasterDetailPage mdp && mdp.IsPresented && !((IMasterDetailPageController)mdp).ShouldShowSplitMode)
            {
                mdp.IsPresented = false;
                return;
            }
            if (root != null && root.SendBackButtonPressed())
                return;
            if (modal != null)
            {
                mainPage.Navigation.PopModalAsync();
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>The pages on the screen, outermost first: the top modal page (or the main page) and the pages it shows.</summary>
        public static IReadOnlyList<Page> DisplayedPages(Application application)
        {
            var pages = new List<Page>();
            var mainPage = application?.MainPage;
            Add(pages, mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage);
            return pages;
        }

        static void Add(List<Page> pages, Page page)
        {
            if (page == null)
                return;
            pages.Add(page);
            switch (page)
            {
                case FlyoutPage fp:
                    if (fp.IsPresented || ((IFlyoutPageController)fp).ShouldShowSplitMode)
                        Add(pages, fp.Flyout);
                    Add(pages, fp.Detail);
                    break;
                case NavigationPage np:
                    Add(pages, np.CurrentPage);
                    break;
                case IPageContainer<Page> container:
                    Add(pages, container.CurrentPage);
                    break;
            }
        }

        /// <summary>
        /// Pages that left the screen disappear, innermost first; pages that came on it are on the platform (so
        /// their alerts show) and appear, outermost first.
        /// </summary>
        void UpdateAppearing()
        {
            Interlocked.Exchange(ref updatePosted, 0);
            var now = DisplayedPages(application);
            var before = shown;
            shown = now;
            foreach (var page in now)
                page.IsPlatformEnabled = true;
            foreach (var page in before.Except(now).Reverse())
                page.SendDisappearing();
            foreach (var page in now.Except(before))
                page.SendAppearing();
        }

        /// <summary>Looks at the screen from a timer; only a change costs the main thread anything.</summary>
        void Watch()
        {
            try
            {
                if (DisplayedPages(application).SequenceEqual(shown))
                    return;
            }
            catch (Exception)
            {
                // The pages changed while they were read: look again, on the main thread.
            }
            if (Interlocked.Exchange(ref updatePosted, 1) == 0)
                new Handler(Looper.MainLooper).Post(UpdateAppearing);
        }
    }
}

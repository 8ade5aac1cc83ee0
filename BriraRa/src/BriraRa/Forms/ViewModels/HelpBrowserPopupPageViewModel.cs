using System;
using System.Collections.Generic;
using System.Linq;
using One.ViewModels;
using BriraRa.Common.HelpSystem;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The help popup: the topics of the downloaded index that match SearchText (in title,
    /// description or keywords), the sticky topics offered as buttons, and whether the popup shows
    /// the help (BrowsingHelp) or the message to support.
    /// </summary>
    public class HelpBrowserPopupPageViewModel : ViewModel
    {
        private bool browsingHelp = true;
        private string searchText;

        public HelpBrowserPopupPageViewModel()
        {
            Title = "Help";
        }

        private IEnumerable<HelpTopic> AllTopics => Application.Current.Help?.Index?.Topics ?? Enumerable.Empty<HelpTopic>();

        public bool BrowsingHelp
        {
            get => browsingHelp;
            set => SetAndNotifyIfChanged(ref browsingHelp, value);
        }

        public bool CanSendFeedback => One.Forms.Net.Email.IsSupported;

        public string SearchText
        {
            get => searchText;
            set
            {
                if (SetAndNotifyIfChanged(ref searchText, value))
                    NotifyPropertyChanged(nameof(Topics));
            }
        }

        public IList<HelpTopic> Topics
        {
            get
            {
                if (string.IsNullOrWhiteSpace(searchText))
                    return AllTopics.ToList();
                var words = searchText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return AllTopics.Where(topic => words.All(word => Contains(topic.Title, word) || Contains(topic.Description, word)
                    || (topic.Keywords?.Any(keyword => Contains(keyword, word)) ?? false))).ToList();
            }
        }

        public IList<HelpTopic> StickyTopics => AllTopics.Where(topic => topic.Sticky).ToList();

        private static bool Contains(string text, string word) => text?.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}

/*
 * Loads a help index of categories and topics from a base address and turns topic links into
 * absolute URIs. Help keeps the base address, platform and idiom it was built with. DownloadIndex
 * fetches "help.json" under that base and stores the parsed HelpIndex in Index, which raises a
 * change notice through the observable base. GetUri then resolves each topic either as an absolute
 * link or as a link relative to the same base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

using LorleTec.Foundations;

namespace BriraRa.Common.HelpSystem
{
	public class HelpCategory
	{
		public string Id { get; set; }
		public string Description { get; set; }
	}

	public class HelpIndex
	{
		public IList<HelpCategory> Categories { get; set; }
		public IList<HelpTopic> Topics { get; set; }

		public HelpCategory GetCategory(string categoryId)
		{
			// Matches the Id ignoring case and returns null when no category has that Id.
			return Categories.FirstOrDefault(item => string.Compare(item.Id, categoryId, true) == 0);
		}
	}

	public class HelpTopic
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string Url { get; set; }
		public IList<string> Keywords { get; set; }
		public string CategoryId { get; set; }
		public bool Sticky { get; set; }
	}

	public class Help : ObservableObject
	{
		private HelpIndex index;
		private string platform;
		private string idiom;

		public Help(string baseUri, string platform, string idiom)
		{
			BaseUri = baseUri;
			this.platform = platform;
			this.idiom = idiom;
		}

		private string BaseUri { get; set; }

		public async Task DownloadIndex()
		{
			using (HttpClient client = new HttpClient())
			{
				HttpResponseMessage response = await client.GetAsync(BaseUri + "help.json");
				// Only a 200 response replaces Index; any other status leaves the previous index
				// in place.
				if ((int)response.StatusCode == 200)
					Index = JsonConvert.DeserializeObject<HelpIndex>(await response.Content.ReadAsStringAsync());
			}
		}

		public System.Uri GetUri(HelpTopic topic)
		{
			string uri;
			if (topic.Url.StartsWith("http://") || topic.Url.StartsWith("https://"))
				uri = topic.Url;
			else
				uri = string.Format("{0}{1}?plat={2}&idiom={3}", BaseUri, topic.Url, platform, idiom);

			return new Uri(uri);
		}

		public HelpIndex Index
		{
			get => index;
			set => SetAndNotifyIfChanged(ref index, value);
		}
	}
}

/*
 * Holds the data for one menu entry, plus the event arguments that carry the entry that was
 * chosen.
 */
using System;

namespace BriraRa.Common.UI
{
	public class MenuItemSelectedEventArgs : EventArgs
	{
		public MenuItem MenuItem { get; private set; }

		public MenuItemSelectedEventArgs(MenuItem item)
		{
			MenuItem = item;
		}
	}

	public class MenuItem
	{
		public MenuItem()
		{

		}

		/// <summary>
		/// The shorter constructors chain down to the five-argument one, which defaults the icon to
		/// an empty string and both RequireInit and RequireAgent to true. DisplayModal is only set
		/// through its property.
		/// </summary>
		public MenuItem(string title, string subtitle)
			: this(title, subtitle, "")
		{
		}

		public MenuItem(string title, string subtitle, string iconSource)
			: this(title, subtitle, iconSource, true)
		{
		}

		public MenuItem(string title, string subtitle, string iconSource, bool requireInit)
			: this(title, subtitle, iconSource, requireInit, true)
		{
		}

		public MenuItem(string title, string subtitle, string iconSource, bool requireInit, bool requireAgent)
		{
			Title = title;
			SubTitle = subtitle;
			IconSource = iconSource;
			RequireInit = requireInit;
			RequireAgent = requireAgent;
		}

		public string Title { get; set; }
		public string SubTitle { get; set; }
		public string IconSource { get; set; }
		public bool RequireInit { get; set; }
		public bool RequireAgent { get; set; }
		public bool DisplayModal { get; set; }
	}


}

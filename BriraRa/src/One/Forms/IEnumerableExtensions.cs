/*
 * Wraps each item in a ListItemViewModel that holds a display text, an optional detail and the
 * item itself, keeping the input order.
 */
using One.Forms.ViewModels;

using System;
using System.Collections.Generic;

namespace One.Forms {
	public static class IEnumerableExtensions {
		public static List<ListItemViewModel<T>> ToListItemViewModel<T>(this IEnumerable<T> items, Func<T, string> textSelector, Func<T, string> detailSelector = null) {
			var result = new List<ListItemViewModel<T>>();
			foreach (var item in items) {
				// Without a detailSelector the detail is an empty string.
				result.Add(new ListItemViewModel<T>(textSelector(item), detailSelector == null ? "" : detailSelector(item), item));
			}
			return result;
		}
	}
}

/*
 * Shows a tree of AccordionItem objects as a flat ListView. Selecting an item inserts its
 * sub-items directly below it and removes the rows of the branch that was expanded before. Setting
 * Items copies the given items into a new ObservableCollection, which becomes ItemsSource.
 * OnPropertyChanged handles the selection. It walks the remembered expanded item up to the
 * selection's level, collapses that item, expands the selection and scrolls to it. It remembers
 * the selection only if the selection has sub-items. ItemsSource must stay the collection built
 * here, because ListItemsSource casts it back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BriraRa.Controls
{
    internal class Accordion : ListView
    {
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable<AccordionItem>), typeof(Accordion), null, BindingMode.OneWay);

        /// <summary>
        /// Reference last passed to SetAccordionItems; it is compared by reference so the list is
        /// rebuilt only for a different collection.
        /// </summary>
        private IEnumerable<AccordionItem> accordionItems;
        /// <summary>
        /// Most recently selected item that had sub-items, whose children are the ones currently
        /// inserted; null after a new Items value.
        /// </summary>
        private AccordionItem lastSelectedParentItem;

        public Accordion()
            : base(ListViewCachingStrategy.RecycleElement)
        {
        }

        void SetAccordionItems(IEnumerable<AccordionItem> items)
        {
            if (accordionItems != items)
            {
                accordionItems = items;
                lastSelectedParentItem = null;
                // A fresh collection replaces ItemsSource, so any rows inserted by earlier
                // expansions disappear.
                ListItemsSource = CreateListItemsSource();
            }
        }

        ObservableCollection<AccordionItem> ListItemsSource
        {
            // Throws InvalidCastException if ItemsSource was set from outside to something other
            // than an ObservableCollection<AccordionItem>.
            get => (ObservableCollection<AccordionItem>)ItemsSource;
            set => ItemsSource = value;
        }

        public IEnumerable<AccordionItem> Items
        {
            get => (IEnumerable<AccordionItem>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        ObservableCollection<AccordionItem> CreateListItemsSource()
        {
            var collection = new ObservableCollection<AccordionItem>();
            // A null Items value yields an empty list.
            foreach (var accordionItem in accordionItems ?? new AccordionItem[0])
            {
                collection.Add(accordionItem);
            }
            return collection;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            try
            {
                if (propertyName == ItemsProperty.PropertyName)
                {
                    // Cleared here too, because SetAccordionItems skips its own reset when the
                    // same collection reference comes back.
                    lastSelectedParentItem = null;
                    SetAccordionItems(Items);
                }
                else if (propertyName == nameof(SelectedItem))
                {
                    if (SelectedItem is AccordionItem selectedItem)
                    {
                        // Nothing is collapsed or expanded when the selection is the remembered
                        // item itself or one of its ancestors, since IsItemChildOf tests whether
                        // selectedItem is an ancestor of the remembered item.
                        if (lastSelectedParentItem != selectedItem && !IsItemChildOf(lastSelectedParentItem, selectedItem))
                        {
                            if (lastSelectedParentItem != null && lastSelectedParentItem.SubItemCount > 0)
                            {
                                // Raises the remembered item to the selection's level, one Parent
                                // per step. For example, a remembered item at level 2 and a
                                // selection at level 0 end at its root ancestor. The loop stops at
                                // a root at the latest, because the root's level is 0.
                                while (selectedItem.Level < lastSelectedParentItem.Level)
                                {
                                    lastSelectedParentItem = lastSelectedParentItem.Parent;
                                }
                            }
                            UnExpandItem(lastSelectedParentItem, selectedItem);
                            ExpandItem(selectedItem);
                        }
                        // Runs on every selection of an AccordionItem, including ones that changed
                        // no rows.
                        ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
                        if (selectedItem.SubItemCount > 0)
                        {
                            lastSelectedParentItem = selectedItem;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true only when parentItem is a strict ancestor of item, found by following the
        /// Parent chain. It returns false for null arguments or the same item.
        /// </summary>
        private bool IsItemChildOf(AccordionItem item, AccordionItem parentItem)
        {
            if (item != null && parentItem != null && item != parentItem)
            {
                var parent = item.Parent;
                while (parent != null)
                {
                    if (parent == parentItem)
                        return true;
                    parent = parent.Parent;
                }
            }
            return false;
        }

        void ExpandItem(AccordionItem item)
        {
            if (item == null)
                return;

            if (item.SubItemCount > 0)
            {
                // Sub-items go right after the item, in SubItems order. An item at index 3 with
                // children A and B puts A at 4 and B at 5. The index advances even for a child
                // that is already listed.
                int index = ListItemsSource.IndexOf(item);
                foreach (var subItem in item.SubItems)
                {
                    index++;
                    if (ListItemsSource.IndexOf(subItem) == -1)
                    {
                        ListItemsSource.Insert(index, subItem);
                    }
                }
            }
        }

        void UnExpandItem(AccordionItem item, AccordionItem currentSelectedItem)
        {
            if (item == null || item.SubItemCount == 0)
                return;

            foreach (var subItem in item.SubItems)
            {
                // This test does not depend on subItem. If the new selection lies anywhere under
                // item, the whole branch stays; otherwise every child and, recursively, its
                // descendants are removed.
                if (!IsItemChildOf(currentSelectedItem, item))
                {
                    if (subItem.SubItemCount > 0)
                    {
                        UnExpandItem(subItem, currentSelectedItem);
                    }
                    ListItemsSource.Remove(subItem);
                }
            }
        }
    }
}

/*
 * Tree node with a Parent link and an ordered list of children. AddSubItem and RemoveSubItem keep
 * that link in step with the list. Level counts ancestors, and GetAllChildrenItems flattens the
 * subtree depth-first. SortSubItems uses the default comparer, so the children must implement
 * IComparable, as AccordionTextItem does.
 */
using System;
using System.Collections.Generic;

namespace BriraRa.Controls
{
    public abstract class AccordionItem : LorleTec.Foundations.ObservableObject
    {
        public AccordionItem Parent { get; private set; }
        public IReadOnlyList<AccordionItem> SubItems => subItems.AsReadOnly();

        /// <summary>
        /// Computed recursively on each read: a root is 0, and a child of a child of a root is 2.
        /// </summary>
        public int Level => Parent != null ? (Parent.Level + 1) : 0;

        public void AddSubItem(AccordionItem item)
        {
            subItems.Add(item);
            item.Parent = this;
        }

        public bool RemoveSubItem(AccordionItem item)
        {
            var result = subItems.Remove(item);
            // The result reports whether the item was in the list; Parent is set to null in either
            // case.
            item.Parent = null;
            return result;
        }

        public void SortSubItems()
        {
            subItems.Sort();
        }

        /// <summary>
        /// Counts direct children only, not the whole subtree.
        /// </summary>
        public int SubItemCount => SubItems?.Count ?? 0;

        public List<AccordionItem> GetAllChildrenItems()
        {
            // Each child is followed by all its descendants. A root with children A (which has A1)
            // and B yields A, A1, B.
            List<AccordionItem> childrenItems = new List<AccordionItem>();
            if (SubItemCount > 0)
            {
                foreach (var item in SubItems)
                {
                    childrenItems.Add(item);
                    if (item.SubItemCount > 0)
                    {
                        childrenItems.AddRange(item.GetAllChildrenItems());
                    }
                }
            }

            return childrenItems;
        }

        protected AccordionItem()
        {
        }

        List<AccordionItem> subItems = new List<AccordionItem>();
    }
}

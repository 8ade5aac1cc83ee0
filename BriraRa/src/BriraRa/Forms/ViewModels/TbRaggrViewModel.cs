/*
 * Selectable accordion entry carrying a Cod value. Changing Selected cascades to every item in
 * SubItems. Since each child runs the same setter, the change reaches all nested levels.
 * UnselectCommand clears the selection of the entry and, through the cascade, of its children.
 */
using System.Windows.Input;

using BriraRa.Controls;
using One.Forms.Commands;

namespace BriraRa.Forms.ViewModels
{
    public class TbRaggrViewModel : AccordionTextItem
    {
        private bool selected;
        private ICommand unselectCommand;

        public string Cod { get; set; }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // The cascade runs only when the value actually changes. Every item in SubItems
                // must be a TbRaggrViewModel, or the cast throws InvalidCastException.
                if (SetAndNotifyIfChanged(ref selected, value))
                {
                    if(SubItems != null)
                    {
                        foreach (var subItem in SubItems)
                        {
                            var subItemVm = (TbRaggrViewModel)subItem;
                            subItemVm.Selected = value;
                        }
                    }
                }
            }
        }

        public ICommand UnselectCommand
        {
            get
            {
                return unselectCommand;
            }
        }

        public TbRaggrViewModel()
        {
            this.unselectCommand = new DelegateCommand<object>(
                (command, args) =>
                {
                    Selected = false;
                });
        }
    }
}

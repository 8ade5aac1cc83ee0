/*
 * Wraps one agent shown in the agent filter, with the command that removes it. The agent is marked
 * as principal when its code matches, ignoring case, the code of the current profile's agent; the
 * principal gets a blue image background and the others orange. Equality and hashing both go
 * through the wrapped TbAgente.
 */
using BriraRa.Entities;
using BriraRa.ViewModels;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Controls
{
    public class FilterTbAgentiItemViewModel : IComparable
    {
        public FilterTbAgentiItemViewModel(TbAgente tbAgente, Command removeCommand)
        {
            TbAgente = tbAgente;
            // Compares case-insensitively, so codes that differ only in letter case still mark the
            // principal agent.
            IsPrincipal = String.Compare(App.Current.CurrentProfile.TbAgente.Key.Cod, tbAgente.Key.Cod, true) == 0;
            RemoveCommand = removeCommand;
        }

        public TbAgente TbAgente { get; private set; }
        public bool IsPrincipal { get; private set; }
        public string ImageSource
        {
            get
            {
                if (IsPrincipal)
                    return "ToolbarCustomers.png";
                else
                    return "ToolbarCustomers.png";
            }
        }
        public Color ImageBackgroundColor
        {
            get
            {
                if (IsPrincipal)
                    return Color.FromHex("#0275d8");
                else
                    return Color.DarkOrange;
            }
        }
        public Command RemoveCommand { get; private set; }

        /// <summary>
        /// A null argument sorts this item after it by returning 1. Any object that is not an item
        /// of this type throws ArgumentException, and the other item's Des is passed on to
        /// TbAgente.CompareTo.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            FilterTbAgentiItemViewModel otherTbAgente = obj as FilterTbAgentiItemViewModel;
            if (otherTbAgente != null)
                return this.TbAgente.CompareTo(otherTbAgente.TbAgente.Des);
            else
                throw new ArgumentException("Object is not a FilterTbAgentiItemViewModel");
        }

        /// <summary>
        /// Two items are equal when their agents are equal, whatever their commands. A non-item or
        /// null gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as FilterTbAgentiItemViewModel;

            if (item == null)
                return false;

            return item.TbAgente.Equals(this.TbAgente);
        }

        /// <summary>
        /// Uses the same agent as Equals, so equal items hash alike in sets and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return TbAgente.GetHashCode();
        }
    }
}

/*
 * Event arguments holding the action strings passed to the constructor and a settable string task,
 * SelectedAction.
 */
using System;
using System.Threading.Tasks;

namespace BriraRa.Forms.ViewModels
{
    public class DisplayOption : EventArgs
    {

        string[] actions;

        public DisplayOption(params string[] actions)
        {
            this.actions = actions;
        }

        public string[] Actions => actions;

        public Task<string> SelectedAction { get; set; }

    }
}

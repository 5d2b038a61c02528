/*
 * Plain data for an alert: title, text, labels and commands for OK and Cancel, plus an OKOnly flag
 * and a Dismissed flag that starts false.
 */
using MvvmCross.Commands;

namespace Zaldevo.Core.ViewModels.Control
{
   

    public class AlertViewModel
    {

        public bool Dismissed { get; set; } = false;

        public bool OKOnly { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public IMvxCommand Ok { get; set; }

        public IMvxCommand Cancel { get; set; }

        public string OkLabel { get; set; }

        public string CancelLabel { get; set; }
    }
}

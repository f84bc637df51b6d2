/*
 * Messenger message that reports a selected count and an overall count, both fixed at
 * construction. No check here keeps the selected count within the total.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class SelectionCountChangedMessage : MvxMessage
    {
        public int TotalSelected { get; private set; }
        public int Total { get; private set; }

        public SelectionCountChangedMessage(object sender, int totalSelected, int total) : base(sender)
        {
            TotalSelected = totalSelected;
            Total = total;
        }
    }
}

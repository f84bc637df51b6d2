/*
 * Messenger message that carries one ImportState value, set at construction and read-only
 * afterwards.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class ImportContactMessage : MvxMessage
    {
        public ImportState State { get; private set; }

        public ImportContactMessage(object sender, ImportState state) : base(sender)
        {
            State = state;      
        }
    }
}

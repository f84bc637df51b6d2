/*
 * Messenger message that carries one boolean login flag, set once in the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class LoginMessage : MvxMessage
    {
        public bool IsLogined { get; private set; }

        public LoginMessage(object sender, bool login) : base(sender)
        {
            IsLogined = login;
        }
    }
}

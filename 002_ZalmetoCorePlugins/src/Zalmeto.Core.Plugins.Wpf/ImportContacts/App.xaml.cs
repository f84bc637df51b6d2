using System.Windows;

namespace Zalmeto.Core.Plugins.Wpf.ImportContacts
{
    public partial class App : Application
    {
    }
}

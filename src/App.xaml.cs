using System.Windows;

namespace RelayPlayer
{
    public partial class App : Application
    {
    }
}

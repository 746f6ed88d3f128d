using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;

namespace Mandalav3
{
    public partial class App : Application
    {
    }
}

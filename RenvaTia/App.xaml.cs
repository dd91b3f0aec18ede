using System.Windows;

namespace RenvaTia
{
    public partial class App : Application
    {
    }
}

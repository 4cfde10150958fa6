using System.Windows;

namespace SoundReset
{
    public partial class App : Application
    {
    }
}

using System.Windows;

namespace QLogFetch
{
    public partial class App : Application
    {
    }
}

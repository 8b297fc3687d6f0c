using System.Windows;

namespace LormeTo_RT_Anonymizer_MG
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}

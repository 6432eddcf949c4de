using System.Windows;
using AgoraCenter.Core;
using AgoraCenter.ViewModels;

namespace AgoraCenter;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        new MainWindow { DataContext = new MainViewModel(new Services()) }.Show();
    }
}

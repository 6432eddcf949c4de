using System.Windows;
using AgoraCenter.ViewModels;

namespace AgoraCenter;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();

    private MainViewModel ViewModel => (MainViewModel)DataContext;

    private void OnLoaded(object sender, RoutedEventArgs e) => ViewModel.Start();

    // Re-checks installed applications, e.g. after one was uninstalled outside the program.
    private async void OnActivated(object? sender, EventArgs e) => await ViewModel.RefreshLocalStateAsync();

    private void OnClosed(object? sender, EventArgs e) => ViewModel.CancelAllOperations();
}

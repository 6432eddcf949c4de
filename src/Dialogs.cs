using System.Windows;

namespace AgoraCenter.ViewModels;

/// <summary>Boîtes de dialogue.</summary>
public static class Dialogs
{
    public static void Error(string title, string message) =>
        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
}

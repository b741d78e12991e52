/*
 * Shell root page whose content is defined in XAML and loaded by InitializeComponent.
 */
namespace MelneLin;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}

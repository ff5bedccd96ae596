/*
 * Prepares the local SQLite database before the main window shows anything. It ensures the
 * database folder exists, applies the schema through a short-lived context, and only then binds
 * the main layout view model. On a SQLite failure it shows an error box, asks the application to
 * shut down and never assigns a view model.
 */
using System.IO;
using System.Windows;
using GymManagement.App.ViewModels;
using GymManagement.Data.Context;
using GymManagement.Data.Seed;
using Microsoft.Data.Sqlite;

namespace GymManagement.App;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

        try
        {
            // Falls back to AppPaths.BaseFolder when the database path has no directory part, so
            // CreateDirectory never receives null.
            Directory.CreateDirectory(Path.GetDirectoryName(AppPaths.DatabasePath) ?? AppPaths.BaseFolder);
            using var context = new GymDbContext();
            DbInitializer.InitializeSchema(context);
        }
        catch (SqliteException ex)
        {
            MessageBox.Show(
                $"Could not initialize local database on this device.\n\n{ex.Message}",
                "Database Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Application.Current?.Shutdown();
            // Returning here keeps the view model from being created against a schema that could
            // not be applied; only SqliteException is handled, other exceptions propagate.
            return;
        }

        DataContext = new MainLayoutViewModel();
    }
}

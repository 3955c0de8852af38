/*
 * Builds the window from its markup and binds it to a migration view model that receives the
 * window itself.
 */
using System.Windows;
using BELRAVEL.Migration.ViewModel;

namespace BELRAVEL.Migration
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MigrationViewModel(this);
        }
    }
}

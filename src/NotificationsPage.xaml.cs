using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvoNia.Vpn;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for NotificationsPage.xaml
    /// </summary>
    public partial class NotificationsPage : Page
    {
        public event System.EventHandler NavigateToMainPage;

        public NotificationsPage()
        {
            InitializeComponent();
        }

        private void OnNavigateToMainPage()
        {
            if (NavigateToMainPage != null)
            {
                NavigateToMainPage(this, System.EventArgs.Empty);
            }
        }

        private void BackIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnNavigateToMainPage();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void Rebind()
        {
            // Clearing first makes the bindings re-read Crm even when it is the same
            // instance, because setting an equal DataContext raises no change.
            this.DataContext = null;
            this.DataContext = Crm.Models.Crm.Instance;
        }

    }
}

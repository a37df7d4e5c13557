/*
 * Shows VpnControllerBase.Instance.Statistics through data binding and raises NavigateToMainPage
 * when the back icon is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvoNia.Vpn;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for StatisticsPage.xaml
    /// </summary>
    public partial class StatisticsPage : Page
    {
        public event System.EventHandler NavigateToMainPage;

        public StatisticsPage()
        {
            InitializeComponent(); 
            // Bound here to the Statistics object present at construction.
            this.DataContext = VpnControllerBase.Instance.Statistics;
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
            // Rebind also picks up a Statistics object replaced since construction; going through
            // null forces a DataContext change even for the same object.
            this.DataContext = null;
            this.DataContext = VpnControllerBase.Instance.Statistics;
        }

    }
}

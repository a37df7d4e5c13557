/*
 * Lets four buttons set ShieldButton.CurrentState to Disconnected, Connecting, Connected or
 * NoConnectivity, then shows the resulting state in lblState.
 */
using System.Windows;
using NorvoNia.MainButton;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            InitializeComponent();
        }

        private void UpdateUI()
        {
            // Reads the state back after each assignment, so the label shows what CurrentState
            // returns, as the enum member's name.
            this.lblState.Content = ShieldButton.CurrentState.ToString();
        }

        /// <summary>
        /// Each click handler sets one state before refreshing, because UpdateUI only reads
        /// CurrentState.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            ShieldButton.CurrentState = NorvoNia.MainButton.ShieldButton.State.Disconnected;
            UpdateUI();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            ShieldButton.CurrentState = NorvoNia.MainButton.ShieldButton.State.Connecting;
            UpdateUI();
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            ShieldButton.CurrentState = NorvoNia.MainButton.ShieldButton.State.Connected;
            UpdateUI();
        }

        private void Button4_Click(object sender, RoutedEventArgs e)
        {
            ShieldButton.CurrentState = NorvoNia.MainButton.ShieldButton.State.NoConnectivity;
            UpdateUI();
        }
    }
}

/*
 * Raises MoveNext when the next button is clicked, so the owner can advance onboarding to the
 * following page; nothing is raised while no handler is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorvoNia.Onboarding
{
    /// <summary>
    /// Interaction logic for LandingPage.xaml
    /// </summary>
    public partial class LandingPage : Page
    {
        public EventHandler MoveNext;

        public LandingPage()
        {
            InitializeComponent();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (MoveNext != null)
            {
                MoveNext(this, EventArgs.Empty);
            }
        }
    }
}

/*
 * Hosts the location list page inside a frame, slides it open with a storyboard when the button is
 * clicked, and removes that storyboard when the page raises its back event. Outside the designer
 * it takes both the page and the storyboard from its resources and binds its grid to the shared
 * controller, so the grid shows the chosen location. When the language changes, it refreshes that
 * location's translations and resets the grid's data context so its bindings read the new text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using NorvoNia.Model;
using NorvoNia.Vpn;

namespace NorvoNia.LocationSelector
{
    /// <summary>
    /// Interaction logic for LocationSelector.xaml
    /// </summary>
    public partial class LocationSelector : UserControl
    {
        private LocationSelectorPage _lsPage;
        private Storyboard _openLocationSelector;

        public LocationSelector()
        {
            InitializeComponent();

            // In the designer, none of this runs, so _lsPage and _openLocationSelector stay null
            // there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                _lsPage = FindResource("lsPage") as LocationSelectorPage;
                _openLocationSelector = FindResource("OpenLocationSelector") as Storyboard;
                
                LocationSelectorFrame.Navigate(_lsPage);

                // Removing the storyboard, rather than stopping it, returns the animated
                // properties to their base values, which closes the selector.
                _lsPage.BackAction += (sender, e) => { _openLocationSelector.Remove(); };

                // Lets the XAML bind to this control's own ButtonMargin and ZeroMargin.
                DataContext = this;

                ucGrid.DataContext = NorvoNiaController.Instance;
            }

            // register for translation changed event
            TranslationByMarkupExtension.TranslationManager.Instance.LanguageChanged += new EventHandler(Instance_LanguageChanged);
        }


        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            // With no location chosen there is no translated text to refresh.
            if (NorvoNiaController.Instance.LocationToConnect != null)
            {
                var val = NorvoNiaController.Instance.LocationToConnect.TranslatedLocation;

                // Force update of ucGrid's datacontext binding
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    NorvoNiaController.Instance.LocationToConnect.UpdateTranslations();
                    // Clearing the context first is needed because assigning the same instance
                    // again is not a change in WPF, so the bindings under ucGrid would not
                    // re-read.
                    ucGrid.DataContext = null;
                    ucGrid.DataContext = NorvoNiaController.Instance;
                }));
            }
        }

        #region DependyPropertys

        public static readonly DependencyProperty ButtonMarginProperty = DependencyProperty.Register("ButtonMargin", typeof(Thickness), typeof(LocationSelector), new UIPropertyMetadata(new Thickness(0, 0, 0, 0), buttonMarginChangedCallback));

        private static void buttonMarginChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args) { var c = (LocationSelector)property; }

        public Thickness ButtonMargin
        {
            get { return (Thickness)GetValue(ButtonMarginProperty); }
            set { SetValue(ButtonMarginProperty, value); }
        }

        public Thickness ZeroMargin { get { return new Thickness(0, 0, 0, 0); } }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the list before the open animation starts, so it shows the current
            // favorites and selection.
            _lsPage.Rebind();
            _openLocationSelector.Begin();
        }
    }
}

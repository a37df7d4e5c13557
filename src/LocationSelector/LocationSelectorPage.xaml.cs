/*
 * Shows the controller's locations as a list that can be filtered, with the current location
 * first, then favorites, then the rest. Rebind rebuilds the list, and picking a row sets the
 * controller's LocationToConnect and raises BackAction. Clicking a star flips the favorite flag,
 * then moves the row one place at a time on a timer until it reaches its new sorted position;
 * clicks are blocked until it arrives. Tag marks the last favorite in the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;
using System;
using System.Windows.Media.Animation;
using NorvoNia.Model;
using NorvoNia.Vpn;

namespace NorvoNia.LocationSelector
{
    /// <summary>
    /// Interaction logic for LocationSelectorPage.xaml
    /// </summary>
    public partial class LocationSelectorPage : Page
    {
        /// <summary>
        /// The hosting LocationSelector subscribes to this to close the selector.
        /// </summary>
        public EventHandler BackAction;
        /// <summary>
        /// Set while Rebind runs: assigning ItemsSource and SelectedItem raises SelectionChanged,
        /// which would otherwise set the location again and close the page.
        /// </summary>
        private bool filterDisabled = false;
        private ObservableCollection<NorvoNiaLocation> _locations;
        public ObservableCollection<NorvoNiaLocation> Locations { get { return _locations; } set { _locations = value; } }
        private Storyboard _ShowTopMarkerAnimation, _HideTopMarkerAnimation;

        public LocationSelectorPage()
        {
            InitializeComponent();
            _ShowTopMarkerAnimation = FindResource("showTopMarker") as Storyboard;
            _HideTopMarkerAnimation = FindResource("hideTopMarker") as Storyboard;

            Rebind();

            // specific styling
            if (Environment.OSVersion.Version.Major == 6)
            {
                lvLocations.Margin = new Thickness(32, 25, 0, 0);
            }
        }

        /// <summary>
        /// A location matches when the trimmed, lowercased filter text is inside its translated
        /// name or its country code, so an empty filter keeps every location. LINQ's OrderBy is
        /// stable, so the second sort becomes the main key and the favorite order survives inside
        /// each group. For example, [A, B(favorite), C(current)] becomes [C, B, A].
        /// </summary>
        private List<NorvoNiaLocation> GetLocations()
        {
            var current = string.Empty;
            if (NorvoNiaController.Instance.LocationToConnect != null) current = NorvoNiaController.Instance.LocationToConnect.CountryName;

            if (NorvoNiaController.Instance.Locations == null) return new List<NorvoNiaLocation>();
            return NorvoNiaController.Instance.Locations.ToList().Where(a =>
                (a.TranslatedLocation != null && a.TranslatedLocation.ToLower().Contains(tbFilter.Text.Trim().ToLower())) 
                || a.CountryCode.ToLower().Contains(tbFilter.Text.Trim().ToLower())).OrderByDescending(a => a.IsFavorite).OrderByDescending(a => a.CountryName == current).ToList();
        }

        /// <summary>
        /// Afterwards at most one item, the last favorite in the list's order, has Tag set to true.
        /// </summary>
        private void MarkLastFavoriteLocation()
        {
            foreach (var l in Locations)
                l.Tag = false;

            var lastFavorite = Locations.Where(a => a.IsFavorite).LastOrDefault();
            if (lastFavorite != null) lastFavorite.Tag = true;
        }

        /// <summary>
        /// Rebind the locations
        /// </summary>
        public void Rebind()
        {
            filterDisabled = true;
            var now = DateTime.Now;
            // Builds a new collection each time rather than changing the old one.
            Locations = new ObservableCollection<NorvoNiaLocation>(GetLocations());
            MarkLastFavoriteLocation();
            lvLocations.ItemsSource = Locations;
            lvLocations.SelectedItem = NorvoNiaController.Instance.LocationToConnect;
            var d = DateTime.Now - now;

            filterDisabled = false;
        }

        public void GoBack()
        {
            if (BackAction != null) BackAction(this, EventArgs.Empty);            
        }

        private void BackIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoBack();
        }


        /// <summary>
        /// Each call moves the item one step toward toIndex and then runs itself again through
        /// Util.SetTimeout with the same timeout. Moving from 5 to 2 takes calls at 5, 4 and 3,
        /// each making one move, and a fourth call that finds the indexes equal.
        /// </summary>
        private void MoveItem(NorvoNiaLocation item, int toIndex, int timeout)
        {
            var fromIndex = Locations.IndexOf(item);

            if (fromIndex == toIndex)
            {
                // This is the only place that turns clicks back on after a star toggle.
                lvLocations.IsHitTestVisible = true;

                MarkLastFavoriteLocation();

                return;
            }

            if (fromIndex > toIndex)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Locations.Move(fromIndex, fromIndex - 1);
                    MarkLastFavoriteLocation();
                }));

                Util.SetTimeout(new Action(() => { MoveItem(item, toIndex, timeout); }), timeout);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Locations.Move(fromIndex, fromIndex + 1);
                    MarkLastFavoriteLocation();
                }));

                Util.SetTimeout(new Action(() => { MoveItem(item, toIndex, timeout); }), timeout);
            }
        }

        private void starEmpty_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (((StackPanel)sender).DataContext as NorvoNiaLocation).IsFavorite = true;

            var l = (((StackPanel)sender).DataContext as NorvoNiaLocation);
            // The index comes from a new sort made after the flag was changed, so it is the row's
            // place under its new favorite state.
            var toIndex = GetLocations().IndexOf(l);
            // Blocks clicks while the row moves, so no second move or selection can start until
            // MoveItem ends.
            lvLocations.IsHitTestVisible = false;
            MoveItem(l, toIndex, 50);

            // Keeps the star click from going on to the row, where it could select the location.
            e.Handled = true;
         }

        private void starFull_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (((StackPanel)sender).DataContext as NorvoNiaLocation).IsFavorite = false;

            var l = (((StackPanel)sender).DataContext as NorvoNiaLocation);
            var toIndex = GetLocations().IndexOf(l);
            lvLocations.IsHitTestVisible = false;
            MoveItem(l, toIndex, 50);
            e.Handled = true;
        }

        private void tbFilter_KeyUp(object sender, KeyEventArgs e)
        {
            Rebind();
        }

        private void lvLocations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filterDisabled) return;

            // Only a single newly added item counts as a pick, and picking also closes the page.
            if (e.AddedItems != null && e.AddedItems.Count == 1)
            {
                var selectedLocation = (NorvoNiaLocation)e.AddedItems[0];
                NorvoNiaController.Instance.LocationToConnect = selectedLocation;
                GoBack();
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tbFilter.Focus();
        }

        private void tbFilter_LostFocus(object sender, RoutedEventArgs e)
        {
            // The filter is cleared, so the selector opens unfiltered next time.
            tbFilter.Text = string.Empty;
            // Queued, so a click on a row that took the focus still picks that row before the
            // list is rebound without the filter.
            Dispatcher.BeginInvoke(new Action(Rebind));
        }

        private void imgClearFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike losing focus, this rebinds at once, because no row click has to be handled
            // first.
            tbFilter.Text = string.Empty;
            Rebind();
        }
    }
}

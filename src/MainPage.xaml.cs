/*
 * Shows the main VPN page. It maps the controller's connection status to headline and subtext
 * states on its own view model, toggles the connection when the shield is clicked, and shows a
 * notifications marker while CRM news exists. Icon clicks do not navigate by themselves; they
 * raise NavigateToPage with the target page for the host to act on. The controller's status is
 * read once at construction and then followed through StatusChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvoNia.Localization;
using TranslationByMarkupExtension;
using NorvoNia.Vpn;
using NorvoNia.ViewModel;
using NorvoNia.MainButton;

namespace NorvoNia
{
	/// <summary>
	/// Interaction logic for MainPage.xaml
	/// </summary>
	public partial class MainPage : Page
	{
		public event EventHandler<EventArgs<NorvoNiaPageEnum>> NavigateToPage;

		public MainPageViewModel model = new MainPageViewModel();

		public MainPage()
		{
			InitializeComponent();

			// Outside the designer, the page follows the controller. It subscribes to status
			// changes, applies the current status once so the headline is right before any change
			// arrives, and binds to the controller instance.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{

				NorvoNiaController.Instance.StatusChanged += NorvoNiaController_StatusChanged;
				HandleConnectionStatus(NorvoNiaController.Instance.CurrentStatus);
				DataContext = NorvoNiaController.Instance;
			}

			// The headline and subtext bind to the page's own view model rather than to the
			// controller.
			HeadLine.DataContext = model;
			SubText.DataContext = model;
			TranslationManager.Instance.LanguageChanged += Instance_LanguageChanged;

			// Adjust Crm popup position if size or location has changed.
			SizeChanged += MainPage_SizeChanged;

			Shield.ShieldClicked += (sender, e) => { NorvoNiaController.Instance.ToggleStatus(); };

			Crm.Models.Crm.Instance.PropertyChanged += (sender, e) =>
			{
				if(e.PropertyName == nameof(Crm.Models.Crm.News))
				{
					// The marker update is queued on the application dispatcher so the control is
					// changed on the UI thread.
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						NotificationsIconMarker.Visibility = Crm.Models.Crm.Instance.News != null ? Visibility.Visible : Visibility.Collapsed;
					}));
                }
			};
			// Sets the marker for news that is already present, since the handler above only
			// reacts to later changes.
			NotificationsIconMarker.Visibility = Crm.Models.Crm.Instance.News != null ? Visibility.Visible : Visibility.Collapsed;
		}

		private void MainPage_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			crmPopupUC.ShowControl();
		}

		public void RemoveNews()
		{
			crmUCContainer.MinHeight = 0;
			crmUCContainer.Visibility = Visibility.Collapsed;
		}

		private void Instance_LanguageChanged(object sender, EventArgs e)
		{
			NorvoNiaController.Instance.UpdateTranslations();
			// Clearing and then restoring the DataContext makes the bindings read the controller
			// again after its translations are refreshed.
			DataContext = null;
			DataContext = NorvoNiaController.Instance;
		}

		private void NorvoNiaController_StatusChanged(object sender, EventArgs<ConnectionStatus> e)
		{
			HandleConnectionStatus(e.Argument);
		}

		private void HandleConnectionStatus(ConnectionStatus connectionStatus)
		{
			// Error and Disconnecting show as Disconnected, and PreparingToConnect shows as
			// Connecting; any status not listed throws ArgumentOutOfRangeException.
			switch (connectionStatus)
			{
				case ConnectionStatus.Disconnected:
				case ConnectionStatus.Disconnecting:
					model.HeadlineState = MainPageViewModel.HeadlineStates.Disconnected;
					model.SubtextState = MainPageViewModel.SubtextStates.Disconnected;
					break;
				case ConnectionStatus.Connecting:
				case ConnectionStatus.PreparingToConnect:
					model.HeadlineState = MainPageViewModel.HeadlineStates.Connecting;
					model.SubtextState = MainPageViewModel.SubtextStates.Connecting;
					break;
				case ConnectionStatus.Connected:
					model.HeadlineState = MainPageViewModel.HeadlineStates.Connected;
					model.SubtextState = MainPageViewModel.SubtextStates.Connected;
					break;
				case ConnectionStatus.Error:
					model.HeadlineState = MainPageViewModel.HeadlineStates.Disconnected;
					model.SubtextState = MainPageViewModel.SubtextStates.Disconnected;
					break;
				case ConnectionStatus.NoInternet:
					model.HeadlineState = MainPageViewModel.HeadlineStates.NoConnectivity;
					model.SubtextState = MainPageViewModel.SubtextStates.NoConnectivity;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Location choice is locked only while Connecting or with NoInternet; every other
			// status, PreparingToConnect included, enables it.
			if (connectionStatus == ConnectionStatus.Connecting || connectionStatus == ConnectionStatus.NoInternet)
			{
				LocationSelection.IsEnabled = false;
			}
			else
			{
				LocationSelection.IsEnabled = true;
			}
		}

		private void OnNavigateToPage(NorvoNiaPageEnum norvoNiaPage)
		{
			// Copying the handler to a local means the null check and the call use the same
			// delegate, even if subscribers change between them.
			var handler = NavigateToPage;
			if (handler != null) handler(this, new EventArgs<NorvoNiaPageEnum>(norvoNiaPage));
		}

		private void UserIcon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OnNavigateToPage(NorvoNiaPageEnum.UserPage);
		}

		private void SettingIconBorder_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OnNavigateToPage(NorvoNiaPageEnum.SettingPage);
		}

		private void StatisticsIcon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OnNavigateToPage(NorvoNiaPageEnum.StatisticsPage);
		}

		private void NotificationsIcon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OnNavigateToPage(NorvoNiaPageEnum.NotificationsPage);
		}

		private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Api.OpenUrl(ExternalLinks.ExtendPremiumLink);
		}
	}
}

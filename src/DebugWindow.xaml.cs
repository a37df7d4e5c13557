/*
 * Gives a debug window for the VPN entry named by VPN_NAME in the current user's phone book. Save
 * rebuilds that entry from the server text box, and Connect dials it with the typed user name and
 * password, logging every dial state and the final result. The phone book opened in the
 * constructor stays open for the window's life and is disposed when the window closes.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using DotRas;
using PasswordBox = System.Windows.Controls.PasswordBox;

namespace NorvoNia
{
	/// <summary>
	/// Interaction logic for DebugWindow.xaml
	/// </summary>
	public partial class DebugWindow : Window
	{
		private RasPhoneBook phoneBook = new RasPhoneBook();
		private const string VPN_NAME = "NorvoNia";

		public DebugWindow()
		{
			InitializeComponent();
			this.phoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));
		}

		protected override void OnClosed(System.EventArgs e)
		{
			this.phoneBook.Dispose();
			base.OnClosed(e);
		}

		private void dialer_DialCompleted(object sender, DotRas.DialCompletedEventArgs e)
		{
			Logging.ZenDebugger.Log(e.ToString());
		}

		private void dialer_StateChanged(object sender, DotRas.StateChangedEventArgs e)
		{
			Logging.ZenDebugger.Log(e.State.ToString());
		}



		void BtnConnect_Click(object sender, RoutedEventArgs e)
		{
			RasDialer dialer = new RasDialer();
			dialer.StateChanged += dialer_StateChanged;
			dialer.DialCompleted += dialer_DialCompleted;
			// Only the typed credentials are used, since stored ones are not allowed, and each
			// click builds a new dialer.
			dialer.AllowUseStoredCredentials = false;
			dialer.EntryName = VPN_NAME;
			dialer.PhoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
			dialer.Credentials = new System.Net.NetworkCredential(TxtUserName.Text, TxtPassword.Password);
			dialer.DialAsync();
		}

		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			RasEntry entry = null;
			// An existing entry of that name is replaced: any live connection through it is hung
			// up first, then the entry is removed.
			if (phoneBook.Entries.Contains(VPN_NAME))
			{

				foreach (var activeConnection in RasConnection.GetActiveConnections())
				{
					if (activeConnection.EntryName.Equals(VPN_NAME))
					{
						activeConnection.HangUp();
					}
				}
				phoneBook.Entries.Remove(VPN_NAME);
			}
			entry = RasEntry.CreateVpnEntry(VPN_NAME, TxtServer.Text, RasVpnStrategy.IkeV2Only, RasDevice.Create("NorvoNia Device", RasDeviceType.Vpn), true);
			phoneBook.Entries.Add(entry);
			// The EAP option is set after the entry is added, and Update then writes that change
			// to the phone book.
			entry.Options.RequireEap = true;
			entry.Update();
		}
	}
}

/*
 * Shows the shared Crm instance's News item through an embedded CrmTextUserControl, hiding itself
 * while there is no news. It rebinds whenever the instance reports that News changed, and it opens
 * clicked links only when they are absolute http or https addresses.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NorvoNia.Crm.Models;

namespace NorvoNia.Crm
{
    /// <summary>
    /// Interaction logic for CrmNewsUserControl.xaml
    /// </summary>
    public partial class CrmNewsUserControl : UserControl
    {
        public CrmNewsUserControl()
        {
            this.InitializeComponent();

            // Skipped in the designer, so Models.Crm.Instance is never touched there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                tbNotif.SetBinding(CrmTextUserControl.TextProperty, new System.Windows.Data.Binding("Text") { Source = Models.Crm.Instance.News, Mode = BindingMode.TwoWay });
                this.Visibility = Models.Crm.Instance.News != null ? Visibility.Visible : Visibility.Collapsed;

                tbNotif.ItemClicked += (sender, args) => {
                    Uri uri;
                    if (!string.IsNullOrEmpty(args.Url)
                        && Uri.TryCreate(args.Url, UriKind.Absolute, out uri)
                        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(uri.AbsoluteUri);
                    }
                };

                Models.Crm.Instance.PropertyChanged += Instance_PropertyChanged;
            }
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "News")
            {
                // The UI work is queued on the application dispatcher, so it runs on the UI thread
                // whichever thread raised the event.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A fresh binding is needed because the old one still has the previous News
                    // object as its Source.
                    tbNotif.SetBinding(CrmTextUserControl.TextProperty, new System.Windows.Data.Binding("Text") { Source = Models.Crm.Instance.News, Mode = BindingMode.TwoWay });
                    this.Visibility = Models.Crm.Instance.News != null ? Visibility.Visible : Visibility.Collapsed;
                }));
            }
        }
    }
}

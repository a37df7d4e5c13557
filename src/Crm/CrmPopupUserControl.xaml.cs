/*
 * Shows a collapsible panel for the CRM popup held in Crm.Instance.PopUp, binding its description,
 * headline, action label and image. It subscribes to the instance's property changes, and each
 * change of PopUp rebinds the controls and runs the show storyboard. Link items and the action
 * button open only http or https addresses. The action and close buttons mark the popup dismissed,
 * run the hide storyboard and show the main application window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using NorvoNia.Crm.Models;
using System.ComponentModel;
using System.Diagnostics;

namespace NorvoNia.Crm
{
    /// <summary>
    /// Interaktionslogik für CrmPopupUserControl.xaml
    /// </summary>
    public partial class CrmPopupUserControl : UserControl
    {
        /// <summary>
        /// Both storyboards are looked up outside the design-mode check, so they also load in the
        /// designer.
        /// </summary>
        Storyboard _showStoryboard;
        Storyboard _hideStoryboard;

        public CrmPopupUserControl()
        {
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                //collapse it
                Height = 0;

                SetBindings();

                // Each item clicked inside the text control opens its own Url, with the same
                // http/https filter as the action button.
                tbNotif.ItemClicked += (sender, args) =>
                {
                    Uri itemUri;
                    if (TryGetWebUri(args.Url, out itemUri))
                    {
                        System.Diagnostics.Process.Start(itemUri.AbsoluteUri);
                    }
                };

                Models.Crm.Instance.PropertyChanged += Instance_PropertyChanged;
            }
            
            _showStoryboard = this.FindResource("ShowStoryboard") as Storyboard;
            _hideStoryboard = this.FindResource("HideStoryboard") as Storyboard;
        }

        private static bool TryGetWebUri(string url, out Uri uri)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void SetBindings(){
            // With no popup the method returns early and leaves the previous bindings and image in
            // place.
            if (Models.Crm.Instance.PopUp == null)
                return;

            try
            {
                tbNotif.SetBinding(CrmTextUserControl.TextProperty,
                          new System.Windows.Data.Binding("Description")
                          {
                              Source = Models.Crm.Instance.PopUp,
                              Mode = System.Windows.Data.BindingMode.TwoWay
                          });

                //PopupImage binding
                try
                {
                    BitmapImage bImage = new BitmapImage();
                    bImage.BeginInit();
                    // The stream is rewound because a previous load leaves its position at the
                    // end; OnLoad then reads the whole image during EndInit, so the bitmap no
                    // longer depends on the stream.
                    Models.Crm.Instance.PopUp.ImageMemoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                    bImage.StreamSource = Models.Crm.Instance.PopUp.ImageMemoryStream;
                    bImage.CacheOption = BitmapCacheOption.OnLoad;
                    bImage.EndInit();
                    bImage.Freeze(); //can be frozen since it's immutable use

                    popupImage.Source = bImage;
                }
                catch { popupImage.Source = null; }//a missing or undecodable image leaves none, not the last popup's

                tbHeadline.SetBinding(TextBlock.TextProperty,
                          new System.Windows.Data.Binding("Headline")
                          {
                              Source = Models.Crm.Instance.PopUp,
                              Mode = System.Windows.Data.BindingMode.TwoWay
                          });
                
                btnAction.SetBinding(Button.ContentProperty,
                          new System.Windows.Data.Binding("ActionLabel")
                          {
                              Source = Models.Crm.Instance.PopUp,
                              Mode = System.Windows.Data.BindingMode.TwoWay
                          });

                // The headline, button and visibility are set even when the image could not be
                // shown.
                this.Visibility = Models.Crm.Instance.PopUp != null ? Visibility.Visible : Visibility.Collapsed;
            }
            catch{}//possible we didnt load a popup but make sure the user control still shows up
        }

        /// <summary>
        /// The name is compared as a string, so only a notification naming exactly "PopUp" triggers
        /// a rebind and the show animation.
        /// </summary>
        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //only listen to popup changes
            if(e.PropertyName == "PopUp")
            {
                SetBindings();
                ShowControl();
            }
        }

        /// <summary>
        /// Stopping both storyboards first keeps a hide and a show from running over each other.
        /// </summary>
        private void HideControl()
        {
            //clear any running storyboards
            _hideStoryboard.Stop();
            _showStoryboard.Stop();

            //start our storyboard
            _hideStoryboard.Begin();
        }

        public void ShowControl()
        {
            // With no popup nothing is started, so a cleared PopUp leaves the control as it was.
            if (Models.Crm.Instance.PopUp != null)
            {
                //clear any running storyboards
                _hideStoryboard.Stop();
                _showStoryboard.Stop();

                //start our storyboard
                _showStoryboard.Begin();
            }

        }
        private void DismissPopup()
        {
            if (Models.Crm.Instance.PopUp != null)
            {
                // The popup is marked dismissed before the hide storyboard runs and the main
                // window is shown.
                Models.Crm.Instance.PopUp.IsDismissed = true;
            }
            HideControl();
            (System.Windows.Application.Current as App).AppWindow.Show();
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DismissPopup();
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri actionUri;
                // The popup is dismissed only after its link was launched; a missing or non-web
                // address leaves it open, and if Process.Start throws, the catch skips the
                // dismissal too.
                if (Models.Crm.Instance.PopUp != null && TryGetWebUri(Models.Crm.Instance.PopUp.ActionUrl, out actionUri))
                {
                    Process.Start(actionUri.AbsoluteUri);

                    DismissPopup();
                }
            }
            catch { }//don't crash program if there's something wrong with the url
        }
    }
}

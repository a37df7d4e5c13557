/*
 * Holds two visibility values for the settings page's debug controls, each raising PropertyChanged
 * on every set so bound elements show or hide.
 */
using System.Windows;

namespace NorvoNia.ViewModel
{
    public class SettingsPageViewModel : NorvoNiaBaseViewModel
    {

        #region DebugLabelActivatorVisibility
        /// <summary>
        /// No initializer, so this starts at Visibility.Visible, the enum's default, while the send
        /// button starts collapsed.
        /// </summary>
        private Visibility _DebugLabelActivatorVisibility;
        public Visibility DebugLabelActivatorVisibility
        {
            get { return _DebugLabelActivatorVisibility; }
            set 
            {
                _DebugLabelActivatorVisibility = value;
                OnPropertyChanged("DebugLabelActivatorVisibility"); 
            }
        }
        #endregion

        #region SendDebugButtonVisibility
        public Visibility SendDebugButtonVisibility
        {
            get { return _SendDebugButtonVisibility; }
            set { _SendDebugButtonVisibility = value; OnPropertyChanged("SendDebugButtonVisibility"); }
        }
        private Visibility _SendDebugButtonVisibility = Visibility.Collapsed;
        #endregion
    }
}

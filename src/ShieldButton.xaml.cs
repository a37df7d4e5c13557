/*
 * Shows the VPN connection state as an animated shield. The constructor takes four storyboards
 * from the control's resources. Outside the designer it subscribes to
 * NorvoNiaController.Instance.StatusChanged and applies the current status at once.
 * HandleConnectionStatus maps each controller status to one of four visual states. The
 * CurrentState setter picks the storyboard for the new state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

using NorvoNia.Vpn;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for ShieldButton.xaml
    /// </summary>
    public partial class ShieldButton : UserControl
    {
        /// <summary>
        /// Visual states of the shield. Several controller statuses can share one state.
        /// </summary>
        public enum State
        {
            Disconnected,
            Connecting,
            Connected,
            NoConnectivity,
        }

        private State _previousState;
        private State _currentState;
        public State CurrentState
        {
            get { return _currentState; }
            set
            {
                // Setting the same state again does nothing, so a storyboard is not restarted for
                // a repeated status.
                if (value != _currentState)
                {
                    _previousState = _currentState;
                    _currentState = value;
                    // The connecting storyboard is removed when the state leaves Connecting,
                    // before the storyboard for the new state begins.
                    if (_currentState == State.Connecting)
                    {
                        _connectingStoryboard.Begin();
                    }
                    else
                    {
                        if (_previousState == State.Connecting)
                        {
                            _connectingStoryboard.Remove();
                        }
                        if (_currentState == State.Connected)
                        {
                            _connectedStoryboard.Begin();
                        }
                        else if (_currentState == State.Disconnected)
                        {
                            _disconnectedStoryboard.Begin();
                        }
                        else if (_currentState == State.NoConnectivity) {
                            _noConnectivityStoryboard.Begin();
                        }
                    }
                }
            }
        }

        private Storyboard _connectingStoryboard;
        private Storyboard _connectedStoryboard;
        private Storyboard _disconnectedStoryboard;
        private Storyboard _noConnectivityStoryboard;

        public ShieldButton()
        {
            InitializeComponent();
            _connectingStoryboard = FindResource("Connecting") as Storyboard;
            _disconnectedStoryboard = FindResource("Disconnected") as Storyboard;
            _connectedStoryboard = FindResource("Connected") as Storyboard;
            _noConnectivityStoryboard = FindResource("NoConnectivity") as Storyboard;

            // In the designer the controller is not touched, so the control renders with its
            // default state.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                NorvoNiaController.Instance.StatusChanged += NorvoNiaController_StatusChanged;
                // Applies the status the controller has now, so the shield is correct before any
                // StatusChanged event arrives.
                HandleConnectionStatus(NorvoNiaController.Instance.CurrentStatus);
            }
        }

        private void NorvoNiaController_StatusChanged(object sender, EventArgs<ConnectionStatus> e)
        {
            HandleConnectionStatus(e.Argument);
        }

        private void HandleConnectionStatus(ConnectionStatus connectionStatus)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.Connected:
                    CurrentState = State.Connected;
                    break;
                // Disconnecting and Error show the same shield as Disconnected. A status that is
                // not listed leaves the current state as it is.
                case ConnectionStatus.Disconnecting:
                case ConnectionStatus.Disconnected:
                case ConnectionStatus.Error:
                    CurrentState = State.Disconnected;
                    break;
                case ConnectionStatus.PreparingToConnect:
                case ConnectionStatus.Connecting:
                    CurrentState = State.Connecting;
                    break;
                case ConnectionStatus.NoInternet:
                    CurrentState = State.NoConnectivity;
                    break;
            }
        }
    }
}

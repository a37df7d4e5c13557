/*
 * WPF control for the main shield button that shows the VPN connection status. It listens to
 * NorvoNiaController.StatusChanged and maps each ConnectionStatus onto four visual states. Setting
 * CurrentState removes the running storyboard, then SetUIForCurrentState shows the matching image
 * and starts that state's animation. StrokeValue can be animated: each change rebuilds StrokeArray
 * as a dash pattern of that length followed by a gap of 1000. Clicks are passed on through the
 * ShieldClicked handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

using NorvoNia.Vpn;
using NorvoNia.DebugLog;
using NorvoNia.Logging;
using System.Collections.Generic;
using System.Resources;

namespace NorvoNia.MainButton
{
    public partial class ShieldButton : UserControl
    {
        public enum State
        {
            Disconnected,
            Connecting,
            Connected,
            NoConnectivity
        }

        /// <summary>
        /// Changing this value, for example from a storyboard, calls OnStrokeValueChanged, which
        /// sets StrokeArray to { value, 1000 }.
        /// </summary>
        public static readonly DependencyProperty StrokeValueProperty = DependencyProperty.Register("StrokeValue", typeof(double), typeof(ShieldButton), new PropertyMetadata(0.0, OnStrokeValueChanged));
        /// <summary>
        /// A value of 0 gives a dash of length zero, so the stroke starts fully hidden.
        /// </summary>
        public static readonly DependencyProperty StrokeArrayProperty = DependencyProperty.Register("StrokeArray", typeof(DoubleCollection), typeof(ShieldButton), new PropertyMetadata(new DoubleCollection { 0, 1000 }));

        private Storyboard _connectingAnimation;
        private Storyboard _connectedAnimation;

        private DoubleCollection StrokeDashArray1;
        private DoubleCollection StrokeDashArray2;
        private DoubleCollection StrokeDashArray3;

        /// <summary>
        /// Raised on left mouse button release over the grid; it stays null unless a caller assigns
        /// it.
        /// </summary>
        public EventHandler ShieldClicked;

        private State _previousState;
        private State _currentState;
        private Storyboard _currentAnimation;

        public ShieldButton()
        {
            StrokeDashArray1 = new DoubleCollection(new double[] { 0, 1000 }.ToList());
            StrokeDashArray2 = new DoubleCollection(new double[] { 45, 1000 }.ToList());
            StrokeDashArray3 = new DoubleCollection(new double[] { 90, 1000 }.ToList());

            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties, such as
            // StrokeArray.
            DataContext = this;

            // The two storyboards come from the control's resources and are reused for every state
            // change.
            _connectingAnimation = FindResource("ConnectingAnimation") as Storyboard;
            _connectedAnimation = FindResource("ConnectedAnimation") as Storyboard;

            // In the designer there is no controller, so the control keeps its default look.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                NorvoNiaController.Instance.StatusChanged += NorvoNiaController_StatusChanged;
                // Syncs with the current status straight away instead of waiting for the next
                // StatusChanged event.
                HandleConnectionStatus(NorvoNiaController.Instance.CurrentStatus);
                // Needed because _currentState starts as Disconnected and the setter ignores
                // unchanged values, so a current status that maps to Disconnected would otherwise
                // leave every image hidden.
                SetUIForCurrentState();
            }
        }

        private void NorvoNiaController_StatusChanged(object sender, EventArgs<ConnectionStatus> e)
        {
            HandleConnectionStatus(e.Argument);
        }

        private void HandleConnectionStatus(ConnectionStatus connectionStatus)
        {
            // A status with no case here leaves CurrentState unchanged.
            switch (connectionStatus)
            {
                case ConnectionStatus.Connected:
                    CurrentState = State.Connected;
                    break;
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

        public double StrokeValue
        {
            get { return (double)GetValue(StrokeValueProperty); }
            set { SetValue(StrokeValueProperty, value); }
        }

        private static void OnStrokeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ShieldButton).StrokeArray = new DoubleCollection { (double)e.NewValue, 1000 };
        }

        public DoubleCollection StrokeArray
        {
            get { return (DoubleCollection)GetValue(StrokeArrayProperty); }
            set { SetValue(StrokeArrayProperty, value); }
        }

        /// <summary>
        /// Stops the effects of the current storyboard before the callback starts the next one, so
        /// two animations never act on the control at once.
        /// </summary>
        void RemoveCurrentAnimation(Action callback)
        {
            if (_currentAnimation != null)
            {
                _currentAnimation.Remove();
            }

            callback();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ShieldClicked != null)
                ShieldClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// All three images are hidden first, so exactly one shows, except in Connecting, where
        /// only the connecting animation is visible.
        /// </summary>
        private void SetUIForCurrentState()
        {
            _currentAnimation = null;
            image_grey.Opacity = 0;
            image_blue.Opacity = 0;
            image_nowifi.Opacity = 0;
            switch (_currentState)
            {
                case State.Disconnected:
                    image_grey.Opacity = 1;
                    break;
                case State.Connecting:
                    _currentAnimation = _connectingAnimation;
                    break;
                case State.Connected:
                    image_blue.Opacity = 1;
                    _currentAnimation = _connectedAnimation;
                    break;
                case State.NoConnectivity:
                    image_nowifi.Opacity = 1;
                    break;
            }

            if (_currentAnimation != null)
            {
                _currentAnimation.Begin();
            }        
        }

        public State CurrentState
        {
            get
            {
                return _currentState;
            }

            set
            {
                // Setting the same state again does nothing, so a running animation is not
                // restarted.
                if (value != _currentState)
                {
                    _previousState = _currentState;
                    _currentState = value;
                    RemoveCurrentAnimation(SetUIForCurrentState);
                }
            }
        }
    }
}

/*
 * Carries either a plain status or an error for StatusChanged. The error constructor forces Status
 * to Error, while the status constructor leaves Error at its default value.
 */
using System;

namespace NorvoNia.Vpn
{
    public class VpnStatusEventArgs : EventArgs
    {
        public ConnectionStatus Status { get; set; }
        public ConnectionError Error { get; set; }

        public VpnStatusEventArgs(ConnectionStatus status)
        {
            this.Status = status;
        }

        public VpnStatusEventArgs(ConnectionError error)
        {
            this.Status = ConnectionStatus.Error;
            this.Error = error;
        }

        /// <summary>
        /// Based on Status, so an args built with the status constructor and ConnectionStatus.Error
        /// also reports true.
        /// </summary>
        public bool HasError { get { return this.Status == ConnectionStatus.Error; } }
    }
}

/*
 * Gathers system and connection diagnostics into one serializable object and saves them through
 * DebugLogFileSystemStore. Connection code calls ReportConnection and ReportConnectionDuration as
 * attempts happen, which keeps LastConnectionData current between saves. Save first calls Refresh,
 * which fills the system fields from DebugLogProvider and then asks Api for the external IP. The
 * file is written only inside that IP callback, so nothing is saved until the lookup answers.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using DotRas;
using RestSharp.Serializers;

using NorvoNia.Logging;
using NorvoNia.Vpn;
using System.Windows.Forms;

namespace NorvoNia.DebugLog
{
    [Serializable]
    public class DebugLogger
    {
        /// <summary>
        /// Single shared instance, built on first access to Instance.
        /// </summary>
        static DebugLogger _Instance;
        public static DebugLogger Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DebugLogger();
                }
                return _Instance;
            }
        }

        public string ExternalIP { get; set; }
        public List<string> AntivirusSoftware { get; set; }
        public Dictionary<string, object>[] VpnEntries { get; set; }
        public Dictionary<string, object>[] NetworkAdapters { get; set; }
        public ConnectionStatusData LastConnectionData { get; set; }
        public string OS { get; set; }
        public DateTime Timestamp { get; set; }
        public Dictionary<string, object>[] RunningProcesses { get; set; }

        /// <summary>
        /// The callback receives the path of the written file and runs only after Refresh has
        /// finished, including the IP lookup.
        /// </summary>
        public void Save(DebugLogFileSystemStore store, Action<String> callback)
        {
            Refresh(() =>
            {
                var file = store.Save(this);
                callback(file);
            });
        }

        /// <summary>
        /// The collector calls run in order on the caller's thread. Callback runs when
        /// GetMyExternalIp invokes its handler, so ExternalIP may still hold the old value when
        /// this method returns.
        /// </summary>
        public void Refresh(Action callback)
        {
            VpnEntries = DebugLogProvider.GetVpnEntries();
            AntivirusSoftware = DebugLogProvider.GetAntivirusPrograms();
            RunningProcesses = DebugLogProvider.GetRunningProcesses();
            NetworkAdapters = DebugLogProvider.GetNetworkInterfaces();
            OS = DebugLogProvider.GetOSNiceName();
            Timestamp = DateTime.Now;

            Api.Instance.GetMyExternalIp((ip, success) =>
            {
                if(success)
                    this.ExternalIP = ip;
                else
                    this.ExternalIP = "Could not be retrieved.";


                callback();
            }
            );
        }

        /// <summary>
        /// Private so the shared Instance is the only logger; LastConnectionData is never null
        /// afterwards.
        /// </summary>
        private DebugLogger() {
            LastConnectionData = new ConnectionStatusData();
        }

        /// <summary>
        /// A null error means success. One call can update two slots: the per-protocol slot when
        /// the protocol name matches IkeV2 or L2Tp, and then either the failed or the successful
        /// slot.
        /// </summary>
        public void ReportConnection(string host, string protocol, string country, string error = null)
        {

            if (protocol == Protocol.IkeV2.Name)
            {
                var ike2connection = new ConnectionStatusData.Connection()
                {
                    AttemptDate = DateTime.Now,
                    Host = host,
                    Protocol = protocol,
                    Success = error == null,
                    Error = error,
                    Country = country
                };

                LastConnectionData.LastIkeV2Connection = ike2connection;
            }

            if (protocol == Protocol.L2Tp.Name)
            {
                var l2tpconnection = new ConnectionStatusData.Connection()
                {
                    AttemptDate = DateTime.Now,
                    Host = host,
                    Protocol = protocol,
                    Success = error == null,
                    Error = error,
                    Country = country
                };

                LastConnectionData.LastL2TPConnection = l2tpconnection;
            }

            if (error != null)
            {
                var connection = new ConnectionStatusData.Connection()
                {
                    AttemptDate = DateTime.Now,
                    Host = host,
                    Protocol = protocol,
                    Success = false,
                    Error = error,
                    Country = country
                };
                LastConnectionData.LastFailedConnection = connection;
            }
            else {
                var connection = new ConnectionStatusData.Connection()
                {
                    AttemptDate = DateTime.Now,
                    Host = host,
                    Protocol = protocol,
                    Success = true,
                    Country = country
                };
                LastConnectionData.LastSuccessfullConnection = connection;
            }
        }

        /// <summary>
        /// Keeps the larger duration by string comparison, for example "00:05:00" replaces
        /// "00:04:59". A null stored Duration is always replaced, because CompareTo(null) is
        /// positive.
        /// </summary>
        public void ReportConnectionDuration(string duration)
        {
            if (LastConnectionData != null)
            {
                var conn = LastConnectionData.LastSuccessfullConnection;
                if (conn != null)
                {
                    if (duration.CompareTo(conn.Duration) > 0)
                    {
                        conn.Duration = duration;
                    }
                }
            }
        }
    }
}

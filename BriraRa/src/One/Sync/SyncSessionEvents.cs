/*
 * Holds the data that sync session events carry. One argument type pairs a message client with its
 * session, and the terminated event carries a summary of session identity, license flags and
 * record counters. Most summary setters are internal, so handlers can only read them.
 */
using System;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Sync.Common;

namespace One.Sync
{
    public class SyncSessionEventArgs : EventArgs
    {
        public SyncSessionBase Session { get; private set; }
        public MessageClient Client { get; private set; }

        /// <summary>
        /// Parameter order is client then session, the reverse of the property order above.
        /// </summary>
        public SyncSessionEventArgs(MessageClient client, SyncSessionBase session)
        {
            this.Session = session;
            this.Client = client;
        }
    }

    public class SyncSessionInfo
    {
        public string SessionId { get; internal set; }
        public bool Licensed { get; internal set; }
        public int LicenseModules { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public string ServerMessage { get; internal set; }
        public int PublisherSchemaVer { get; internal set; }

        public bool IsInit { get; internal set; }
        public int Count { get; internal set; }
        public int RecordSent { get; internal set; }
        public int RecordReceived { get; internal set; }
        public int RecordConflict { get; internal set; }

        /// <summary>
        /// Start time is fixed at construction, and only the end time can change later.
        /// </summary>
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; internal set; }

        public TimeSpan ElapsedTime
        {
            get
            {
                // This is zero until EndTime is reassigned; set 90 seconds after construction, it
                // gives 00:01:30.
                return EndTime - StartTime;
            }
        }

        public SyncSessionInfo()
        {
            this.SessionId = null;
            this.ReadOnly = false;
            this.Licensed = false;
            this.ServerMessage = "";
            LicenseModules = 0;
            this.IsInit = false;
            this.Count = 0;
            this.RecordSent = 0;
            this.RecordReceived = 0;
            this.RecordConflict = 0;
            // One DateTime.Now read feeds both fields, so the starting span is exactly zero.
            this.EndTime = this.StartTime = DateTime.Now;
        }
    }

    public class SyncTerminatedEventArgs : EventArgs
    {
        public SyncSessionInfo SyncSessionInfo { get; private set; }
        public SyncTerminatedEventArgs(SyncSessionInfo sessionInfo)
        {
            this.SyncSessionInfo = sessionInfo;
        }
    }

}

/*
 * Holds one sync run's settings: the subscriber identity, the local storage, the server address
 * and protocol, and the optional actions such as resource download, XE document creation and shift
 * close. Identity values are fixed in the constructor, and the remaining switches can be changed
 * before the client uses them.
 */
using System;
using One.Common.Data;
using One.Common.Constants;
using LorleTec.Sync.Common;

namespace BriraRa.Sync {
	/// <summary>
	/// Read by SyncOneClient for endpoint parsing, request parameters and local storage queries.
	/// </summary>
	public class SyncOptions {

		public string SubscriberPartId { get; private set; }
		public string PartId { get; private set; }
		public string PubbId { get; private set; }
		public string ProductLine { get; private set; }
		public string DeviceId { get; private set; }
		public short Azienda { get; private set; }
		public string CodAge { get; set; }
		public int CodMag { get; set; }

		public LocalStorage Storage {get; private set;}

		public SyncMode SyncDirection { get; set; }
		public SyncFilesMode SyncFiles { get; set; }
		public SyncFilesMode SyncStatistics { get; set; }
		public string SyncFilesDestinationPath { get; set; }
		public bool DownloadResourceFiles { get; set; }
		public string ResourceFilesPath { get; set; }
		public bool CreateXEDocument { get; set; }
		public DocXETipo XEType { get; set; }
		public DateTime XEDocumentDate { get; set; }
		public bool CloseWorkShift { get; set; }
		public bool RequestInit { get; set; }
		public string Credentials { get; set; }
		public string SyncTmpPath { get; set; }
		public int SubscriberSchemaVer { get; private set; }
		public PublicationMetadata SubscriberPublicationMetadata { get; private set; }
		public int PublisherSchemaVer { get; set; }
		/// <summary>
		/// Parsed by the SyncOneClient constructor as "host" or "host:port".
		/// </summary>
		public string ServerAddress { get; set; }
		public int CommandTimeout { get; set; }
		public int Proto { get; set; }
		public string ClientAgent { get; set; }
		public bool WaitServer { get; set; }

		/// <summary>
		/// Defaults: sync in both directions, file and statistics sync disabled, all optional
		/// actions off, protocol 3.
		/// </summary>
		private SyncOptions() {
			SyncDirection = SyncMode.Both;
			SyncFiles = SyncFilesMode.SyncDisabled;
			SyncStatistics = SyncFilesMode.SyncDisabled;
			this.RequestInit = false;
			this.CloseWorkShift = false;
			this.CreateXEDocument = false;
			DownloadResourceFiles = false;
			Proto = 3;
		}

		/// <summary>
		/// Chains to the private constructor first, so the defaults apply before the identity,
		/// storage and schema values are assigned.
		/// </summary>
		public SyncOptions(LocalStorage storage, string productLine, string subscriberPartId, string partId, string pubbId, string deviceId, short codAz, int subscriberSchemaVer, PublicationMetadata meta) : this() {
			ProductLine = productLine;
			Storage = storage;
			SubscriberPartId = subscriberPartId;
			PartId = partId;
			PubbId = pubbId;
			DeviceId = deviceId;
			Azienda = codAz;
			SubscriberSchemaVer = subscriberSchemaVer;
			SubscriberPublicationMetadata = meta;
		}
	}
}

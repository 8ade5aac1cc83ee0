/*
 * Reconcile failure that carries an integer code, usually an ErrorCode value, and the offending
 * Row. Codes are grouped in steps of 100 below 1000, then conflicts from 1000 and forced refresh
 * at 2000.
 */
using System;

using LorleTec.Core;
using LorleTec.Internal.Core.Data.Virtual;

namespace LorleTec.Sync.Common {
	public class SyncReconcileDataException : SyncCommandException {
		public enum ErrorCode {
			ConstraintViolation = 100,
			VerRecViolation = 200,
			ResolveLoop = 300,
			NotFound = 400,
			OrphanRecord = 500,
		
			InsertConflict = 1000,
			UpdateConflict = 1100,
			DeleteConflict = 1200,
		
			ForcedRefresh = 2000,
		}

		public int Code { get; set; }

        public Row RawData { get; set; }

		public SyncReconcileDataException() : base() { ;}

        public SyncReconcileDataException(int code, string message, Row rawdata)
            : base(message) {
			this.Code = code;
            this.RawData = rawdata;
        }

		public SyncReconcileDataException(int code, string message, Row rawdata, Exception innerException)
            : base(message, innerException) {
			this.Code = code;
            this.RawData = rawdata;
        }

		/// <summary>
		/// Requires RawData; the parameterless constructor leaves it null, so reading Data then
		/// throws.
		/// </summary>
		public string Data {
            get { return RawData.ToString(); }
        }

		/// <summary>
		/// Renders the message with the code formatted against ErrorCode, plus the inner
		/// exception's message when present.
		/// </summary>
		public override string ToString() {
			if(InnerException == null) {
				return string.Format("{0} ({1})", Message, Conversions.FormatEnum(typeof(ErrorCode), Code));
			} else {
				return string.Format("{0} ({1}): {2}", Message, Conversions.FormatEnum(typeof(ErrorCode), Code), InnerException.Message);
			}
		}
	}
}

using System;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;

namespace LorleTec.Sync.Common
{
    /// <summary>
    /// The interface is internal, yet the ReconcileDataOperation enum it takes is public.
    /// </summary>
    interface IReconcileData
    {
		/// <summary>
		/// This is called back when the RowReconciler has encountered an error while 
		/// trying to reconcile a row. The client can do what they wish with any data
		/// contained in the Row and optionally can direct the RowReconciler to do one
		/// of two things:
		///		1. Ignore the error and continue reconciling the other rows.
		///		2. Trap the error and continue reconciling the other rows. (The row 
		///		   is neither inserted, updated or deleted.)
		/// If the client does not directly handle the error then the RowReconciler
		/// will continue to throw the error which will abort the whole process.
		/// </summary>
		/// <returns>
		/// true: OK to continue processing rows, false: abort Reconcile process
		/// </returns>
		bool ResolveRowConflict(ReconcileDataOperation operation, ReconcileRowContext context, System.Exception innerException);
   }

	/// <summary>
	/// Type of operation being performed.
	/// </summary>
	public enum ReconcileDataOperation : byte
	{
		/// <summary>
		/// The enum is backed by a byte, so it may hold at most 256 values; Init, at 0, is what an
		/// unset field reads as.
		/// </summary>
		Init,
		Insert,
		Update,
		Delete
	}
}

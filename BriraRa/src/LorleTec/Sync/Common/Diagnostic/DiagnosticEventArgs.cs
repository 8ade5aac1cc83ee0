/*
 * Event data that pairs a diagnostic text message with the object that reported it; both can be
 * changed after construction.
 */
using System;

namespace LorleTec.Sync.Common.Diagnostic
{
   public class DiagnosticEventArgs : EventArgs
   {
      public object Sender { get; set; }
      public string Message { get; set; }

      public DiagnosticEventArgs(object sender, string message)
      {
         Sender = sender;
         Message = message;
      }
   }
}

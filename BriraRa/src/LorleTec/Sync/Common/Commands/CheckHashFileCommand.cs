/*
 * Checks one file against an expected hash by comparing the string from Crypto.ComputeMD5Hash with
 * the given value, ignoring case; it returns true only on a match and wraps any exception in
 * SyncCommandException.
 */
using System;
using LorleTec.Core.Utils;

namespace LorleTec.Sync.Common.Commands
{
   public class CheckHashFileCommand : SyncCommandBase
   {
      protected string fileName;
      protected string hash;

      public CheckHashFileCommand(string fileName, string hash)
      {
         this.fileName = fileName;
         this.hash = hash;
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            return String.Compare(Crypto.ComputeMD5Hash(fileName), hash, true) == 0;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }
      }
   }
}

/*
 * Makes sure the outgoing session folder and this transaction's outgoing temp folder exist before
 * extraction writes data files.
 */
using System;
using System.IO;

namespace LorleTec.Sync.Common.Commands
{
    public class PrepareFolderOutCommand : SyncCommandBase
    {
        public PrepareFolderOutCommand(SyncSessionBase session, string transactionId)
            : base(session, transactionId)
        {
            // empty
        }

        protected override bool ExecuteCommand()
        {
            // Declared before the try so the error message can show the temp path; it is still
            // empty if the failure happens before the path is built.
            string tmpPath = "";
            try
            {
                string sourcePath = session.SessionPathOut;
                tmpPath = Path.Combine(session.SessionTmpPathOut, transactionId);
                if (Directory.Exists(sourcePath) == false) Directory.CreateDirectory(sourcePath);
                if (Directory.Exists(tmpPath) == false) Directory.CreateDirectory(tmpPath);

                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(String.Format("PrepareFolderOutCommand error {0}: {1}",tmpPath, ex.Message), ex);
            }
        }
    }
}

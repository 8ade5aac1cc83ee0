/*
 * Packages or unpacks the attachment files listed in the "FilesRig" data select for one sync
 * transaction. On SQL Server sessions it groups rows by lowercased Cod and nets each group's URLs
 * against delete rows. It then looks up each group's source folder in FilesTes and writes one
 * archive per group under the outgoing temp path with ArchiveFilesCommand. On other sessions it
 * creates one folder per Cod under the incoming path and creates or removes "_deleted" marker
 * files from each row's SyncOper, then unpacks any matching archive from the incoming temp path
 * with UnCompressFileCommand. IsPathInside drops built paths that resolve outside their base
 * folder, and any exception is rethrown as SyncCommandException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using LorleTec.Core;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;
using DataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace LorleTec.Sync.One.Commands
{
    public class FilesUnitsCommand : SyncCommandBase
    {
        public FilesUnitsCommand(SyncSessionBase session, string transactionId, TableFile tableFile)
            : base(session, transactionId, tableFile)
        {
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                // The SQL Server branch builds archives to send; the else branch receives archives
                // and applies marker files.
                if (session.SQLType == SyncSessionBase.SQLTypeEnum.TipoSQLServer)
                {
                    // Archives go in a per-transaction subfolder of the session's outgoing temp
                    // path.
                    string destPath = Path.Combine(this.session.SessionTmpPathOut, transactionId);
                    DataTable table = tableFile.DataHolder.DataSelects["FilesRig"].DataTable;

                    if (table.Rows.Count() != 0)
                    {
                        // Maps each lowercased Cod to the URLs still to send after delete rows
                        // have cancelled earlier ones.
                        Dictionary<string, List<string>> filesGroupByCodTes = new Dictionary<string, List<string>>();
                        // Row order matters. Rows (a.jpg, 1) then (a.jpg, 3) leave the group
                        // empty, while (a.jpg, 3) then (a.jpg, 1) leave [a.jpg]. A delete of a URL
                        // not yet seen changes nothing.
                        foreach (Row row in table.Rows)
                        {
                            byte syncOper = row.Field<byte>("SyncOper");
                            // Cod and Url are lowercased, so keys and duplicate checks ignore
                            // case.
                            string codTes = row.Field<string>("Cod").ToLower();
                            string url = row.Field<string>("Url").ToLower();

                            if (!filesGroupByCodTes.ContainsKey(codTes))
                            {
                                filesGroupByCodTes.Add(codTes, new List<string>());
                            }

                            // A repeated non-delete row for a URL already in the list is ignored,
                            // so each URL appears at most once per group.
                            bool exists = filesGroupByCodTes[codTes].Contains(url);
                            //ManiGest-392 (syncOper è 3 da sync 4.0.13 , mentre prima era 2 per delete immagine) 
                            if (exists && syncOper == 3)
                            {
                                // Se esistono due files con lo stesso nome e hanno sync operation != da 3 (Delete) il secondo non viene spedito.
                                filesGroupByCodTes[codTes].Remove(url);
                            }
                            else if (!exists && syncOper != 3)
                            {
                                filesGroupByCodTes[codTes].Add(url);
                            }
                        }

                        if (filesGroupByCodTes.Count != 0)
                        {
                            foreach (string codTes in filesGroupByCodTes.Keys)
                            {
                                // A group whose URLs were all cancelled by deletes gets no archive
                                // and no FilesTes lookup.
                                if (filesGroupByCodTes[codTes].Count != 0)
                                {
                                    // An empty result means FilesTes has no row for this Cod, or
                                    // its Path is NULL or empty.
                                    string srcPath = GetSourcePath(session.Az, codTes);

                                    // Throwing here stops the whole command, so groups after this
                                    // one are not archived either.
                                    if (srcPath.Trim() == "" || !Directory.Exists(srcPath))
                                    {
                                        throw new Exception(string.Format("Percorso files non valido o inesistente ({0}): '{1}'", codTes, srcPath));
                                    }

                                    // With tableFile.Name "Docs" and Cod "abc" the name is
                                    // "Docs.Files-abc.archive". An empty Cod gives
                                    // "Docs.Files-[blank].archive", the same name the receiving
                                    // branch looks for.
                                    string fileName = Path.Combine(destPath, string.Format("{0}.Files-{1}.archive", tableFile.Name, ((codTes == "") ? "[blank]" : codTes)));

                                    // A Cod whose archive name resolves outside destPath skips
                                    // this group only, without an error.
                                    if (!IsPathInside(destPath, fileName))
                                    {
                                        continue;
                                    }

                                    // URLs are relative to the group's source folder. Any that
                                    // resolve outside it are left out of the archive.
                                    string[] urls = filesGroupByCodTes[codTes].Where(u => IsPathInside(srcPath, Path.Combine(srcPath, u))).ToArray();

                                    SyncCommandBase command = new ArchiveFilesCommand(fileName, srcPath, urls, true);
                                    command.Execute();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Archives are read from the incoming temp path, and their contents and the
                    // marker files go under "Files" in the incoming session path.
                    string srcPath = Path.Combine(session.SessionTmpPathIn, transactionId);
                    string dstPath = Path.Combine(Path.Combine(session.SessionPathIn, transactionId), "Files");
                    DataTable table = tableFile.DataHolder.DataSelects["FilesRig"].DataTable;

                    if (table.Rows.Count() != 0)
                    {
                        // Maps each Cod folder name to its full path. The final loop uses it to
                        // find which archives to unpack.
                        Dictionary<string, string> filesGroupByCodTes = new Dictionary<string, string>();
                        // One connection and one parameterised command are reused for every row.
                        // Only the Guid parameter changes between lookups.
                        using (DbConnection conn = session.CreateConnection(session.DbConnectionString))
                        {
                            conn.Open();

                            using (DbCommand cmd = conn.CreateCommand())
                            {
                                // Reads the Url that the database currently stores for the record
                                // that the row refers to.
                                cmd.CommandText = "SELECT Url FROM FilesRig WHERE Guid = @Guid";

                                DbParameter prmGuid = cmd.CreateParameter();
                                prmGuid.ParameterName = "@Guid";
                                prmGuid.DbType = DbType.Guid;
                                cmd.Parameters.Add(prmGuid);

                                foreach (Row row in table.Rows)
                                {
                                    byte syncOper = row.Field<byte>("SyncOper");
                                    string codTes = row.Field<string>("Cod").ToLower();

                                    // An empty Cod becomes "[blank]", which matches the archive
                                    // naming on the sending side.
                                    if (codTes == "")
                                        codTes = "[blank]";

                                    string codPath = Path.Combine(dstPath, codTes);

                                    // A Cod that resolves outside the Files folder is skipped. No
                                    // folder, marker or archive is handled for it.
                                    if (!IsPathInside(dstPath, codPath))
                                    {
                                        continue;
                                    }

                                    string url = row.Field<string>("Url").ToLower();
                                    string fileName = "";

                                    // The folder is created the first time a Cod is seen, even if
                                    // no marker file is written for it later.
                                    if (!filesGroupByCodTes.ContainsKey(codTes))
                                    {
                                        filesGroupByCodTes.Add(codTes, codPath);

                                        if (!Directory.Exists(codPath))
                                        {
                                            Directory.CreateDirectory(codPath);
                                        }
                                    }

                                    // For Delete and Update rows, the Url already stored in the
                                    // database gets an empty "<url>_deleted" marker file. No
                                    // marker is written when no Url is found.
                                    if (syncOper == (byte)ReconcileDataOperation.Delete || syncOper == (byte)ReconcileDataOperation.Update)
                                    {
                                        prmGuid.Value = row.Field<Guid>("SyncGuidRec");
                                        object refRow = cmd.ExecuteScalar();
                                        // A missing record and a NULL Url both give an empty name,
                                        // so no marker is created.
                                        fileName = (refRow == DBNull.Value || refRow == null) ? "" : refRow.ToString();

                                        if (!string.IsNullOrEmpty(fileName))
                                        {
                                            fileName = Path.Combine(codPath, fileName + "_deleted");
                                            if (IsPathInside(codPath, fileName))
                                            {
                                                // File.Create returns an open stream, and disposing
                                                // it at once leaves an empty file.
                                                using (File.Create(fileName)) { }
                                            }
                                        }
                                    }

                                    // A row with SyncOper 1 removes any existing marker for its
                                    // own (lowercased) Url.
                                    if (syncOper == 1)
                                    {
                                        fileName = Path.Combine(codPath, url + "_deleted");
                                        if (IsPathInside(codPath, fileName) && File.Exists(fileName))
                                            File.Delete(fileName);
                                    }
                                }
                            }
                        }

                        // Runs after the connection is closed. Each Cod seen in the rows has its
                        // archive unpacked into its folder, and a Cod with no archive in the temp
                        // folder is skipped.
                        foreach (var file in filesGroupByCodTes)
                        {
                            string fileName = Path.Combine(srcPath, string.Format("{0}.Files-{1}.archive", tableFile.Name, file.Key));
                            if (File.Exists(fileName))
                            {
                                SyncCommandBase command = new UnCompressFileCommand(session, transactionId, fileName, file.Value);
                                command.Execute();
                            }
                        }
                    }
                }

                // Reaching this point means every group was handled. Failures surface only as
                // exceptions.
                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Both paths are made absolute. The base gets exactly one trailing separator, so a base
        /// "C:\out" accepts "C:\out\a.jpg" but not "C:\output\a.jpg" or "C:\out" itself. The
        /// comparison is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsPathInside(string basePath, string path)
        {
            string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Values are put into the SQL text with Conversions.ToSql, not with parameters. coalesce
        /// turns a NULL Path into "", and no matching row makes ExecuteScalar return null, which
        /// also gives "".
        /// </summary>
        protected string GetSourcePath(short az, string cod)
        {
            string sql = string.Format("select coalesce(Path, '') as Path from FilesTes where Az = {0} and Cod = {1}", Conversions.ToSql(az), Conversions.ToSql(cod));

            object path = session.CreateCommand(sql).ExecuteScalar();

            if (path != null)
            {
                return Conversions.ToString(path);
            }

            return "";
        }
    }
}

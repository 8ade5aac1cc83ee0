/*
 * A diagnostics page lists info cells in a table, can mail their text to support, and backs up or
 * restores the app's data as ".obk" zip archives. The constructor adapts the toolbar to the
 * platform and adds the view model's custom info rows. The backup handler writes the database file
 * plus each user data folder into one archive. A restore picks an archive from the external
 * storage folder, replaces the database and the folders it contains, and checks every extracted
 * path against the private data root.
 */
using Android.AccessibilityServices;
using Android.Content;
using Android.OS;
using Android.Provider;
using One.Core;
using One.Forms.Net;
using One.Forms.ViewModels;
using BriraRa.Forms.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorleTec.Core.Archive;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LorleTec.Core.Archive.ZipStorer;

namespace One.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagnosticPage : ContentPage
    {
        public DiagnosticPage(DiagnosticPageViewModel viewModel)
        {
            InitializeComponent();

            // On Windows the navigation bar is hidden and the backup/restore item is removed, so
            // that handler can only be reached on other platforms.
            if (OneApp.Current.IsWindows)
            {
                NavigationPage.SetHasNavigationBar(this, false);
                ToolbarItems.Remove(toolbarItemBackupRestore);
            }

            BindingContext = viewModel;

            if (!Email.IsSupported)
                ToolbarItems.Remove(toolbarItemSendEmail);

            // Each item goes into the existing section whose title matches case-insensitively. If
            // none matches, an empty title sends it to the shared "Informazioni aggiuntive"
            // section. Any other title gets a new section, which is added to the root at once so
            // later items with the same title find it.
            if (viewModel.CustomInfo.Count > 0)
            {
                TableSection customInfoSection = new TableSection()
                {
                    Title = "Informazioni aggiuntive"
                };

                foreach (var item in viewModel.CustomInfo)
                {
                    TableSection itemSection = tableData.Root.Where(s => string.Compare(s.Title, item.SectionTitle, true) == 0).FirstOrDefault();
                    if (itemSection == null)
                    {
                        if (string.IsNullOrEmpty(item.SectionTitle))
                            itemSection = customInfoSection;
                        else
                        {
                            itemSection = new TableSection(item.SectionTitle)
                            {
                                Title = item.SectionTitle
                            };
                            tableData.Root.Add(itemSection);
                        }
                    }

                    TextCellView textCell = new TextCellView()
                    {
                        Label = item.Label,
                        Text = item.Text
                    };
                    if (item.Command != null)
                    {
                        textCell.ImageButtonIsVisible = true;
                        textCell.ImageButtonIcon = item.CommandIcon;
                        textCell.ImageButtonCommand = item.Command;
                    }

                    ViewCell viewCell = new ViewCell()
                    {
                        View = textCell,
                        Height = 64
                    };
                    itemSection.Add(viewCell);
                }

                // The shared section is appended last and only when it got at least one cell, so
                // no empty section is shown.
                if (customInfoSection.Count > 0)
                    tableData.Root.Add(customInfoSection);
            }

        }

        /// <summary>
        /// Collects one indented "Label: Text" line for every ViewCell whose view is a
        /// TextCellView, in table order. This covers the cells added in the constructor and any
        /// such cells already in the table.
        /// </summary>
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                string notes = "";
                foreach (var section in tableData.Root)
                {
                    foreach (var viewCell in section.Where(s => s is ViewCell))
                    {
                        var textCellView = (viewCell as ViewCell).View as TextCellView;
                        if (textCellView != null)
                            notes += $"    {textCellView.Label}: {textCellView.Text}\r\n";
                    }
                }
                // The header is added only when at least one line was collected. With no lines,
                // the notes stay empty.
                if (!string.IsNullOrEmpty(notes))
                    notes = "\r\n\r\nInformazioni di diagnostica:\r\n\r\n" + notes;

                await Diagnostic.SendMessageToSupport(Navigation, notes, "informazioni di diagnostica");
            }
            catch (Exception ex)
            {
                OneApp.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// The One instance is closed before the action sheet appears, so it is closed even if the
        /// user cancels. The finally block calls UpdateStatus(true) on every path, including
        /// errors.
        /// </summary>
        async void ToolbarItemBackupRestore_Clicked(object sender, EventArgs e)
        {
            OneApp.Current.One.Close();

            ActivityPage statusPage = null;
            try
            {
                // The action sheet returns the text of the chosen button, so these labels must
                // match the literals compared below.
                string operation = await DisplayActionSheet("Backup / Restore", "Annulla", null, "Backup dati e catalogo", "Restore dati e catalogo");
                if (operation == "Backup dati e catalogo")
                {
                    statusPage = new ActivityPage("Backup dati e catalogo in corso...");
                    // The popup is not awaited, so the backup runs while it is shown. The finally
                    // block dismisses it.
                    _ = Navigation.ShowPopupAsync(statusPage);

                    var archiveName = await BackupData(OneApp.Current.Config.ExternalStorageDataPath);

                    OneApp.Current.Messages.Info($"Backup eseguito in " + archiveName);
                }
                else if (operation == "Restore dati e catalogo")
                {
                    var fileName = await PickFilename(OneApp.Current.Config.ExternalStorageDataPath);
                    if (fileName != null)
                    {
                        statusPage = new ActivityPage("Ripristino dati e catalogo in corso...");
                        _ = Navigation.ShowPopupAsync(statusPage);

                        await RestoreData(fileName);

                        OneApp.Current.Messages.Info("Restore eseguito");
                    }
                }
            }
            catch (Exception ex)
            {
                OneApp.Current.Messages.Error(ex);
            }
            finally
            {
                if (statusPage != null)
                    statusPage.Dismiss();

                OneApp.Current.UpdateStatus(true);
            }
        }

        /// <summary>
        /// Maps a display label to each "mobile_*.obk" path and returns the path for the label the
        /// user picks. It returns null on cancel or when no label matches.
        /// </summary>
        async Task<string> PickFilename(string folder)
        {
            Dictionary<string, string> files = new Dictionary<string, string>();

            foreach (string fileName in Directory.GetFiles(folder, "mobile_*.obk"))
            {
                string key = Path.GetFileNameWithoutExtension(fileName).Replace("mobile_", "");
                const string formatDate = "yyyyMMddHHmmss";
                // Only a fourteen-digit name, in the same layout that BackupData writes, is read
                // as year, month, day, hour, minute and second. Other names keep their bare suffix
                // as the label.
                if (key.Length == formatDate.Length && long.TryParse(key, out long temp))
                {
                    var backupDate = DateTime.MinValue;
                    Try.Execute(() =>
                    {
                        backupDate = new DateTime(int.Parse(key.Substring(0, 4)), int.Parse(key.Substring(4, 2)), int.Parse(key.Substring(6, 2)), int.Parse(key.Substring(8, 2)), int.Parse(key.Substring(10, 2)), int.Parse(key.Substring(12, 2)));
                    });
                    // If the date could not be built, backupDate stays at MinValue and the label
                    // falls back to "Backup $" plus the digits. For example, "99999999999999" has
                    // month 99 and becomes "Backup $99999999999999".
                    if (backupDate > DateTime.MinValue)
                        key = $"Backup del {backupDate:dd/MM/yy HH:mm:ss}";
                    else
                        key = "Backup $" + key;
                }
                // Dictionary.Add throws ArgumentException if two files produce the same label.
                files.Add(key, fileName);
            }

            var keys = new List<string>(files.Keys);
            // The minus sign reverses the comparison, so the labels are listed in descending
            // string order.
            keys.Sort((a, b) => -string.Compare(a, b));

            string keyName = await DisplayActionSheet("Seleziona un file di backup", "Annulla", null, keys.ToArray());
            if (keyName != null && files.TryGetValue(keyName, out string fullFileName))
                return fullFileName;

            return null;
        }

        /// <summary>
        /// Builds the archive on a thread-pool thread and returns its full path. The name is
        /// stamped with local time to the second, in the format PickFilename parses back.
        /// </summary>
        async Task<string> BackupData(string destinationFolder)
        {
            return await Task.Run(() =>
            {
                try
                {
                    string archiveName = Path.Combine(destinationFolder, $"mobile_{DateTime.Now:yyyyMMddHHmmss}.obk");

                    using (var zip = ZipStorer.Create(archiveName, $"Backup area One eseguito il {DateTime.Now}"))
                    {
                        // The database is stored under its bare file name. RestoreData detects it
                        // by comparing entry names with that same name.
                        zip.AddFile(Compression.Deflate, OneApp.Current.CurrentProfile.OnePath, Path.GetFileName(OneApp.Current.CurrentProfile.OnePath), "database");

                        var userFolders = Directory.GetDirectories(OneApp.Current.Config.UserPrivateDataPath);
                        foreach (string userFolder in userFolders)
                        {
                            string folderName = Path.GetFileName(userFolder);
                            // Folders whose names start with "." or "_" are skipped, so their
                            // contents are never backed up.
                            if (folderName.StartsWith(".") || folderName.StartsWith("_"))
                                continue;

                            foreach (var fileName in Directory.GetFiles(userFolder, "*", SearchOption.AllDirectories))
                            {
                                // The entry name is the file's path under the user data folder, for
                                // example "Mario/Catalogo/a.png", so the catalogue and the print
                                // templates come back with the data.
                                string asName = Path.Combine(folderName, Path.GetRelativePath(userFolder, fileName));
                                zip.AddFile(Compression.Deflate, fileName, asName, null);
                            }
                        }
                    }

                    return archiveName;
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        /// <summary>
        /// Rejects any file whose extension is not exactly ".obk" (case-sensitive) before opening
        /// it. It then extracts entries in central directory order on a background thread.
        /// </summary>
        async Task RestoreData(string fileName)
        {
            if (Path.GetExtension(fileName) != ".obk")
                throw new WarningException("Archivio di backup " + fileName + " non supportato");

            await Task.Run(() => 
            {
                bool restoreData = false;

                List<string> userFolders = new List<string>();

                using (var zip = ZipStorer.Open(fileName, FileAccess.Read))
                {
                    foreach (var zipEntry in zip.ReadCentralDir())
                    {
                        // An entry whose name equals the database file name, ignoring case,
                        // overwrites the current profile's database. Any existing file is deleted
                        // first.
                        if (string.Compare(zipEntry.FilenameInZip, Path.GetFileName(OneApp.Current.CurrentProfile.OnePath), true) == 0)
                        {
                            restoreData = true;
                            if (File.Exists(OneApp.Current.CurrentProfile.OnePath))
                                File.Delete(OneApp.Current.CurrentProfile.OnePath);
                            zip.ExtractFile(zipEntry, OneApp.Current.CurrentProfile.OnePath);
                        }
                        else
                        {
                            string userFolder = Path.GetDirectoryName(zipEntry.FilenameInZip);
                            string destinationFolder = Path.Combine(OneApp.Current.Config.UserPrivateDataPath, userFolder);
                            // Rejects entries whose directory part resolves outside the private
                            // data root, such as "../x/a.png". Entries extracted before the throw
                            // stay on disk.
                            if (!IsInsideFolder(OneApp.Current.Config.UserPrivateDataPath, destinationFolder))
                                throw new WarningException("Il backup " + fileName + " contiene un percorso non valido: " + zipEntry.FilenameInZip);

                            // Each distinct entry directory, compared case-insensitively, is wiped
                            // and recreated the first time it appears. Later entries in the same
                            // directory then add files to it and do not delete them.
                            if (userFolders.FirstOrDefault(item => string.Compare(item, userFolder, true) == 0) == null)
                            {
                                userFolders.Add(userFolder);
                                if (Directory.Exists(destinationFolder))
                                {
                                    Directory.Delete(destinationFolder, true);
                                    Directory.CreateDirectory(destinationFolder);
                                }
                            }
                            // Only the file name of the entry is kept, and it is joined to the
                            // checked directory. A second check makes sure the joined name still
                            // lies in that folder.
                            string destinationName = Path.Combine(destinationFolder, Path.GetFileName(zipEntry.FilenameInZip));
                            if (!IsInsideFolder(destinationFolder, destinationName))
                                throw new WarningException("Il backup " + fileName + " contiene un percorso non valido: " + zipEntry.FilenameInZip);
                            zip.ExtractFile(zipEntry, destinationName);
                        }
                    }

                    // An archive with neither the database nor any folder entry is reported as
                    // having nothing to restore.
                    if (!restoreData && userFolders.Count == 0)
                        throw new WarningException("Il backup " + fileName + " non contiene nessuna dato da ripristinare");
                }
            });
        }

        /// <summary>
        /// Both paths are made absolute and lose trailing separators, and then they are compared
        /// ordinally. The path counts as inside when it equals the base or starts with the base
        /// plus a separator. For example, with base "/data/user", "/data/user/Mario" is inside but
        /// "/data/userX" and "/data/user/../other" are not. A null or empty argument stands for the
        /// current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(fullPath, fullBase, StringComparison.Ordinal)
                || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
    }
}

/*
 * Hands a generated report file to the rest of Android, either by copying it to a Documents folder
 * and opening it with an external viewer through an intent, or by wrapping its path in a print
 * adapter. Dispose deletes the file at the stored path, so View and PdfDocumentAdapter both refuse
 * to run afterwards. The adapter reads the file only when printing writes, so this object must
 * outlive the print job.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.Core.Content;
using System;
using System.IO;
using Uri = Android.Net.Uri;
namespace LorleTec.Reports.Droid
{
  /// <summary>
  /// Renderer del report
  /// </summary>
  public class ReportPreview: IDisposable
  {
    /// <summary>
    /// Path report
    /// </summary>
    string path = null;
    /// <summary>
    /// Numero pagine
    /// </summary>
    int pages;
    /// <summary>
    /// Flag di disposizione
    /// </summary>
    bool disposed = false;

    /// <summary>
    /// Costruttore
    /// </summary>
    /// <param name="path">Path completo del file frpx</param>
    /// <param name="pages">Numero di pagina</param>
    public ReportPreview(string path, int pages = 1)
    {
      this.path = path;
      this.pages = pages;
    }

    /// <summary>
    /// Path file generato
    /// </summary>
    public string Path { get { return this.path; } }

    /// <summary>
    /// Visualizza il report con intent
    /// </summary>
    public void View()
    {
      // Checked because Dispose has already deleted the file this method reads.
      if (disposed)
      {
        throw new ObjectDisposedException(typeof(ReportPreview).Name);
      }

      //Open PDF
      Context context = Android.App.Application.Context;
      byte[] array = File.ReadAllBytes(path);
      string sdCardStatus = Android.OS.Environment.ExternalStorageState;
      string contentType = "application/pdf";
      string extension = System.IO.Path.GetExtension(path);
      string filepath = "";

      // API level 29 and above copies to the app-specific Documents folder, older levels to the
      // shared one; the copy is always named "report" plus the source extension, so each call
      // overwrites the previous copy.
      if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
      {
        filepath = System.IO.Path.Combine(context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).AbsolutePath, "report" + extension);
      }
      else
      {
        filepath = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).AbsolutePath, "report" + extension);
      }

      File.WriteAllBytes(filepath, array);
      Java.IO.File pFile = new Java.IO.File(filepath);
      pFile.SetReadable(true, false);

      // The authority must match a FileProvider declared in the manifest whose shared paths cover
      // the chosen folder, or GetUriForFile throws.
      Uri pUri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", pFile);
      var intent = new Intent(Intent.ActionView);
      intent.SetDataAndType(pUri, contentType);
      intent.AddFlags(ActivityFlags.GrantReadUriPermission);
      intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
      intent.AddFlags(ActivityFlags.NewDocument);
      // NewTask is required because the activity is started from the application context, not from
      // an activity.
      intent.AddFlags(ActivityFlags.NewTask);
      try
      {
        Application.Context.StartActivity(intent);
      }
      catch (Exception)
      {
        // When no installed app handles the intent, a short toast replaces the exception.
        Toast.MakeText(Application.Context, "No Application Available to View PDF", ToastLength.Short).Show();
      }
    }

    /// <summary>
    /// Visualizza il report da anndroid
    /// </summary>
    public GenericPrintAdapter PdfDocumentAdapter()
    {
      if (disposed)
      {
        throw new ObjectDisposedException(typeof(ReportPreview).Name);
      }
      return new GenericPrintAdapter(path, pages);
    }

    /// <summary>
    /// Disposiabile
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Disposiabile
    /// </summary>
    void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // Set before deleting, so a second Dispose skips the delete.
        disposed = true;
        File.Delete(path);
      }
    }
  }
}

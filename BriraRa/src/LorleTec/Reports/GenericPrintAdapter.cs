/*
 * Gives the Android print framework an existing file by copying its bytes unchanged into the
 * destination descriptor. OnLayout describes a document without a page count, then OnWrite streams
 * the whole file and reports every page as written.
 */
using Android.OS;
using Android.Print;
using Java.IO;
using System;

namespace LorleTec.Reports
{
  /// <summary>
  /// The mian Droid Adapter 
  /// </summary>
  public class GenericPrintAdapter : PrintDocumentAdapter
  {
    string path = "";
    int pageCount = 1;
    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="path">Path del file da stampare</param>
    /// <param name="pages">Numero di pagine</param>
    public GenericPrintAdapter(string path, int pages = 1)
    {
      this.path = path;
      this.pageCount = pages;
    }

    public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
    {
      PrintDocumentInfo info = new PrintDocumentInfo.Builder("Cambiami!")
                                                                    .SetContentType(PrintContentType.Document)
                                                                    .Build();
      // Passing true marks the content as changed, so the framework asks for a fresh write after
      // each layout.
      callback.OnLayoutFinished(info, true);
    }

    public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
    {
      InputStream input = null;
      OutputStream output = null;
      try
      {
        input = new FileInputStream(path);
        output = new FileOutputStream(destination.FileDescriptor);

        byte[] buf = new byte[16384];
        int bytesRead;

        // Read returns -1 at end of stream; a 40000-byte file takes reads of 16384, 16384 and 7232
        // bytes, then stops. Cancellation is checked after each read, so the last chunk read is
        // dropped.
        while ((bytesRead = input.Read(buf)) >= 0 && !cancellationSignal.IsCanceled)
        {
          output.Write(buf, 0, bytesRead);
        }

        if (cancellationSignal.IsCanceled)
        {
          callback.OnWriteCancelled();
        }
        else
        {
          // The requested ranges are ignored because the whole file is always copied.
          callback.OnWriteFinished(new PageRange[] { PageRange.AllPages });
        }
      }
      catch (Java.Lang.Exception e)
      {
        // Only Java exceptions reach the failure callback; others propagate.
        callback.OnWriteFailed(e.Message);
        System.Console.WriteLine("Exception printing PDF" + e.Message);
      }
      finally
      {
        try
        {
          // Null-conditional calls cover a stream that failed to open.
          input?.Close();
          output?.Close();
        }
        catch (Java.IO.IOException e)
        {
          System.Console.WriteLine("Exception cleaning up from printing PDF" + e.Message);
        }
      }
    }
  }
}

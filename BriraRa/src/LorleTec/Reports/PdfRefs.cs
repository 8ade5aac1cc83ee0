/*
 * Records the stream position at each StoreXRef call, in call order. Both flushes are needed
 * because the writer buffers text, and Position would otherwise miss bytes not yet written. The
 * object is returned unchanged.
 */
using System.Collections.Generic;
using System.IO;

namespace LorleTec.Reports
{
    internal class PdfRefs
    {
        #region "Constructors"

        public PdfRefs()
        {
            XRefs = new List<long>();
        }

        #endregion "Constructors"

        public List<long> XRefs { get; private set; }

        public PdfObject StoreXRef(StreamWriter writer, PdfObject obj)
        {
            writer.Flush();
            writer.BaseStream.Flush();
            XRefs.Add(writer.BaseStream.Position);
            return obj;
        }

    }
}

/*
 * Base of PDF resources: each holds the object that numbers it and writes its own body through
 * Serialize.
 */
namespace LorleTec.Reports
{
    internal abstract class PdfResource
    {
        public PdfObject Id { get; private set; }

        public PdfResource(PdfObject id)
        {
            Id = id;
        }

        public abstract string Serialize(string pdfVersion);
    }



}

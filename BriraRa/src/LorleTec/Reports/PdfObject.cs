/*
 * Numbers PDF objects from one static counter shared by all callers. After Reset, GetNext returns
 * objects with Id 1, 2, 3 and so on, and numbering restarts only when Reset is called again.
 */
namespace LorleTec.Reports
{
    internal class PdfObject
    {
        private static int currentId = 0;

        public int Id { get; private set; }

        public string Content { get; set; }

        private PdfObject()
        {

        }

        public static void Reset()
        {
            currentId = 0;
        }

        public static PdfObject GetNext()
        {
            return new PdfObject()
            {
                Id = ++currentId
            };
        }

    }
}

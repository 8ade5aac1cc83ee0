using System;
using System.Collections.Generic;

namespace LorleTec.Reports.Storages {
    /// <summary>
    /// Classe che genera un insieme di dati di esempio, da utilizzare come facciata per gli storage personalizzati
    /// </summary>
    public class ExampleDataGeneratorStorage : IStorage {
        private int currentIndex;
        private int recordCount;
        private Dictionary<string, object> data = new Dictionary<string, object>();
        private Random random;
        public IDictionary<string, object> Variabiles { get; private set; } = new Dictionary<string, object>();

        /// <summary>
        /// Inizializza una nuova istanza
        /// </summary>
        /// <param name="recordCount">Numero di record da generare</param>
        public ExampleDataGeneratorStorage(int recordCount = 10) {
            random = new Random();

            // Values below 1 (including zero and negatives) are raised to 1, so the storage always
            // has at least one record and index 0 is always valid.
            this.recordCount = Math.Max(1, recordCount);
        }

        /// <summary>
        /// Numero di record presenti nello storage
        /// </summary>
        public int RecordCount { get { return recordCount; } }

        /// <summary>
        /// Posizione del record corrente
        /// </summary>
        public int CurrentRecordIndex { get { return currentIndex; } }

        /// <summary>
        /// Determina se ci sono altri record
        /// </summary>
        public bool HasMoreRecords { get { return currentIndex < RecordCount - 1; } }

        /// <summary>
        /// Numero di pagina corrente 
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Passa al record successivo
        /// </summary>
        /// <returns>true se ci sono altri record</returns>
        public bool NextRecord() {
            // The index stops at RecordCount - 1, so calling this past the end leaves the cursor
            // on the last record. The result tells whether a further record exists after the move,
            // not whether the move happened.
            if (HasMoreRecords)
                currentIndex++;
            return HasMoreRecords;
        }

        /// <summary>
        /// determina se l'ultima pagina corrente è quella finale (tutti i record sono stati visualizzati) o solo un pagina intermedi
        /// dice quindi se MEMO LastPage è da valorizzare
        /// </summary>
        public bool IsLastPage { get; set; }

        /// <summary>
        /// determina se MEMO FirstPage è da valorizzare 
        /// </summary>
        public bool IsFirstPage { get { return PageNumber == 1; } }

        /// <summary>
        /// determina se MEMO OtherPage è da valorizzare ; ossia se la pagina non è la PRIMA o l'ULTIMA
        /// </summary>
        public bool IsOtherPage { get { return !IsFirstPage && !IsLastPage; } }

        /// <summary>
        /// Passa al record precedente
        /// </summary>
        /// <returns>true se ci sono altri record</returns>
        public bool PrevRecord() {
            // The index never goes below 0. The return value is HasMoreRecords, not whether a
            // previous record exists, so after a successful step back it is true whenever
            // RecordCount is at least 2.
            if (currentIndex > 0)
                currentIndex--;
            return HasMoreRecords;
        }

        /// <summary>
        /// Reimposta la posizione dello storage al primo elemento
        /// </summary>
        /// <param name="firstInitilization">Se vero inizializza le strutture interne, se no assume che il look-up sia già stato calcolato</param>
        public void Reset(bool firstInitilization) {
            // The argument is ignored because there is no look-up to build. PageNumber 0 keeps
            // IsFirstPage false until the caller sets the first page to 1.
            currentIndex = 0;
            IsLastPage = false;
            PageNumber = 0;
        }

        public object RetrieveField(string fieldName, bool convertNullToDefault) {
            // The order of checks matters: a name matching several rules gets the first match.
            // Doubles fall in [1, 99). Integers are rounded from [100, 200], giving 100 to 200
            // inclusive.
            if (IsDouble(fieldName))
                return (random.NextDouble() * 98.0 + 1.0);
            if (IsInteger(fieldName))
                return (int)(Math.Round(random.NextDouble() * 100.0 + 100.0));
            if (IsUm(fieldName))
                return "Nr";
            return RetrieveFieldAsString(fieldName, "");
        }



        /// <summary>
        /// Recupera il valore del campo indicato dallo storage
        /// </summary>
        /// <param name="fieldName">Nome del campo da whcercare</param>
        /// <param name="format">Format string; se vuota non ha effetto</param>
        public string RetrieveFieldAsString(string fieldName, string format) {
            // A format containing '#' is applied to a fixed sample, 12.34 or 123. For example
            // "#,##0.00" gives "12.34" or "123.00", with the separators of the current culture.
            if (format.IndexOf('#') > -1)
                return string.Format("{0:" + format + "}", IsDouble(fieldName) ? 12.34 : 123);

            // This value is a fixed literal with a comma separator and does not depend on the
            // culture. Integer fields return the current year.
            if (IsDouble(fieldName))
                return "12,34";
            if (IsInteger(fieldName))
                return DateTime.Now.Year.ToString();
            if (IsUm(fieldName))
                return "Pz";
            if (IsCod(fieldName))
                return "C" + CurrentRecordIndex.ToString();
            if (IsShortField(fieldName))
                return "S" + CurrentRecordIndex.ToString();
            return "Elem. #" + CurrentRecordIndex.ToString();
        }

        /// <summary>
        /// Any name containing ".cod" matches, including the unit-of-measure fields. Those fields
        /// are still caught earlier by IsUm, because IsUm is checked first.
        /// </summary>
        private bool IsCod(string fieldName) {
            return fieldName.ToLower().Contains(".cod");
        }

        /// <summary>
        /// This matching is substring-based, so any name containing "cap" also falls here, not only
        /// CAP fields.
        /// </summary>
        private bool IsShortField(string fieldName) {
            string lowerCaseFieldName = fieldName.ToLower();
            return lowerCaseFieldName.Contains("serie") || lowerCaseFieldName.Contains("cap");
        }

        private bool IsUm(string fieldName) {
            return fieldName.StartsWith("DocRig.CodUm", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsDouble(string fieldName) {
            return fieldName.StartsWith("DocTes.Stam", StringComparison.OrdinalIgnoreCase)
                || fieldName.StartsWith("DocTes.Imp", StringComparison.OrdinalIgnoreCase)
                || fieldName.StartsWith("DocTes.Tot", StringComparison.OrdinalIgnoreCase)
                || fieldName.StartsWith("Totali.", StringComparison.OrdinalIgnoreCase)
                ;
        }

        private bool IsInteger(string fieldName) {
            return fieldName.StartsWith("DocTes.Anno", StringComparison.OrdinalIgnoreCase)
                || fieldName.StartsWith("DocRig.Anno", StringComparison.OrdinalIgnoreCase)
                || fieldName.StartsWith("DocTes.Nr", StringComparison.OrdinalIgnoreCase)
                || fieldName.StartsWith("DocRig.Nr", StringComparison.OrdinalIgnoreCase)
                ;
        }

        /// <summary>
        /// Restituisce lo storage da utilizzare per un SubReport: un nuovo storage di esempio con lo stesso numero di record
        /// </summary>
        public IStorage GetSubReportStorage(string fieldName) {
            // The subreport storage gets a fresh random source and starts its own cursor at 0,
            // independent of this storage's position.
            return new ExampleDataGeneratorStorage(recordCount);
        }
    }
}

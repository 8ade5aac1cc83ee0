using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using use = LorleTec.Internal.Core.Extensions.VirtualTableExtensions;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.Virtual;


namespace LorleTec.Sync.One
{
    /// <summary>
    /// Classe per la gestione del Riconcile di gruppi di righe.
    /// </summary>
    class ReconcileDocs
    {
        #region DATA_STRUCT

        /// <summary>
        /// Receives the rows of one transaction. The same list is cleared and refilled after the
        /// call, so it must not be kept.
        /// </summary>
        public delegate void ElabTransactDelegate(List<DataRowIndex> transactRows);

        /// <summary>DataRow (virtuale) indicizzato.</summary>
        public class DataRowIndex
        {
            /// <summary>Indice assoluto per il confronto RD.RowInsertDate vs RT.SysSyncDataId.</summary>
            public long IdRow { get; set; }

            /// <summary>Indice virtuale inizializzazione (per specifiche unità) per il confronto RD.RowInsertDate vs RT.SysSyncDataId.</summary>
            public string KeyRow { get; set; }

            /// <summary>DataRow (virtuale) vero e proprio.</summary>
            public Row Row { get; set; }

            /// <summary>Colonne da processare.</summary>
            public IEnumerable<LorleTec.Sync.Common.DataColumn> Columns { get; set; }

            /// <summary>Nome della tabella virtuale.</summary>
            public string TableName { get; set; }
        }

        /// <summary>Confronto DataRowIndex per chiave primaria client.</summary>
        public class DocsKey : IEqualityComparer<DataRowIndex>
        {
            /// <summary>
            /// Two rows are equal on Tipo, Anno, Serie and Nr only. Header, line and detail rows of
            /// one document therefore compare equal.
            /// </summary>
            public bool Equals(DataRowIndex x, DataRowIndex y)
            {
                var xTipo = use.Field<string>(x.Row, "Tipo");
                var xAnno = use.Field<Int16>(x.Row, "Anno");
                var xSerie = use.Field<string>(x.Row, "Serie");
                var xNr = use.Field<int>(x.Row, "Nr");

                var yTipo = use.Field<string>(y.Row, "Tipo");
                var yAnno = use.Field<Int16>(y.Row, "Anno");
                var ySerie = use.Field<string>(y.Row, "Serie");
                var yNr = use.Field<int>(y.Row, "Nr");

                //Check whether the products' properties are equal.
                return xTipo == yTipo && xAnno == yAnno && xSerie == ySerie && xNr == yNr;
            }

            /// <summary>
            /// The hash uses the same four fields as Equals, joined with "-".
            /// </summary>
            public int GetHashCode(DataRowIndex obj)
            {
                var xTipo = use.Field<string>(obj.Row, "Tipo");
                var xAnno = use.Field<Int16>(obj.Row, "Anno");
                var xSerie = use.Field<string>(obj.Row, "Serie");
                var xNr = use.Field<int>(obj.Row, "Nr");

                //Calculate the hash code for the product.
                return string.Format("{0}-{1}-{2}-{3}", xTipo, xAnno, xSerie, xNr).GetHashCode();
            }
        }
        #endregion

        /// <summary>Tabella del file.</summary>
        private TableFile tableFile;
        /// <summary>Id progressivo transazioni, riportato anche nei righi in caso di limit e offset.</summary>
        private int nextIdTrans;
        /// <summary>Dati del rigo precedente .</summary>
        private DataRowIndex prevDataIndex;

        /// <summary>
        /// Groups DocTes, DocRig and DocRigDet rows into one transaction per document and hands
        /// each group to a callback.
        /// </summary>
        public ReconcileDocs(TableFile tableFile)
        {
            this.tableFile = tableFile;
        }

        /// <summary>Esegui il Riconcile con richiamata per ogni transazione.</summary>
        public bool ReconcileWithTransact(ElabTransactDelegate ElabTransact)
        {
            return ReconcileWithTransact(ElabTransact, false);
        }

        /// <summary>Esegui il Riconcile con richiamata per ogni transazione specificando se inizializzazione.</summary>
        public bool ReconcileWithTransact(ElabTransactDelegate ElabTransact, bool isInit)
        {
            #region INIT
            // With no data the callback is never invoked, and the result is still true.
            if (!tableFile.DataHolder.HasData)
                return true;

            var sw = new Stopwatch();
            sw.Start();
            #endregion

            #region INDICE

            // Headers are added first, then lines, then details. OrderBy is stable, so rows with
            // equal keys keep this order.
            List<DataRowIndex> transactIndex = new List<DataRowIndex>(tableFile.DataHolder.RowsCount);

            AddToTransactIndex("DocTes", transactIndex, isInit);
            AddToTransactIndex("DocRig", transactIndex, isInit);
            AddToTransactIndex("DocRigDet", transactIndex, isInit);
            #endregion

            #region GROUP

            var lastTransactDataUnitId = 0;
            this.nextIdTrans = 0;
            this.prevDataIndex = null;

            IOrderedEnumerable<DataRowIndex> orderedEnumerable;
            if (isInit)
            {
                // This is a text order. A document sorts as header "A-1-S-7-_-_", then line
                // "A-1-S-7-3-_", then detail "A-1-S-7-3-2". Numbers compare as text, so Riga 10
                // sorts before Riga 9.
                orderedEnumerable = transactIndex.OrderBy(k => k.KeyRow);
            }
            else
            {
                // Rows of one document group together only if they are consecutive in SyncId
                // order.
                orderedEnumerable = transactIndex.OrderBy(k => k.IdRow);
            }

            var list = new List<DataRowIndex>();
            foreach (var dataUnit in orderedEnumerable)
            {
                // The first row returns id 0, which equals the initial value, so no empty list is
                // flushed before it.
                if (currentTransactionId(dataUnit) != lastTransactDataUnitId)
                {
                    // Processo la precedente transazione.
                    ElabTransact.Invoke(list);
                    // nextIdTrans now holds the current row's id, which was advanced by the call
                    // above.
                    lastTransactDataUnitId = nextIdTrans;
                    list.Clear();
                }

                list.Add(dataUnit);
            }

            // Non potrebbe capitare MAI a causa della presenza della DocTes
            // mi tengo fuori dai piedi il caso per evitare inutili if and/or impreviste eccezioni ...

            // Processo l'ultima transazione.
            ElabTransact.Invoke(list);


            #endregion

            sw.Stop();
            return true;
        }

        /// <summary>Restituisce id transazione corretto.</summary>
        /// <remarks>
        /// Si presume uno order by per RowInsertDate sui DocTes e si raggruppano i
        /// righi solo se consecutivi rispetto alla testata.
        /// </remarks>
        private int currentTransactionId(DataRowIndex dataRowIndex)
        {
            // The id advances on every key change from the previous row. A document that reappears
            // later gets a new id: keys A, B, A give 0, 1, 2.
            if (prevDataIndex != null)
            {
                var xTipo = use.Field<string>(dataRowIndex.Row, "Tipo");
                var xAnno = use.Field<Int16>(dataRowIndex.Row, "Anno");
                var xSerie = use.Field<string>(dataRowIndex.Row, "Serie");
                var xNr = use.Field<int>(dataRowIndex.Row, "Nr");

                var yTipo = use.Field<string>(prevDataIndex.Row, "Tipo");
                var yAnno = use.Field<Int16>(prevDataIndex.Row, "Anno");
                var ySerie = use.Field<string>(prevDataIndex.Row, "Serie");
                var yNr = use.Field<int>(prevDataIndex.Row, "Nr");

                if (xTipo != yTipo || xAnno != yAnno || xSerie != ySerie || xNr != yNr)
                    nextIdTrans++;
            }

            this.prevDataIndex = dataRowIndex;
            return nextIdTrans;
        }

        /// <summary>Aggiungi index per ordinamento logico.</summary>
        /// <remarks>
        /// Usa logica standard.
        /// Per POCKET il Riconcile usa l'ordinamento assou per RowInsertDate.
        /// Mentre per la inizializzazione dovrebbe usare un tipo di ordinamento 'logico' (dal momento che
        /// sull'allineamento tablet si possono fare operazioni di delete).
        /// </remarks>
        void AddToTransactIndex(string tableName, List<DataRowIndex> transactIndex, bool isInit)
        {
            DataSelect dataSelect = tableFile.DataHolder.DataSelects[tableName];

            foreach (Row dataRow in dataSelect.DataTable.Rows)
            {
                long idRow = 0;
                String keyRow = "";
                if (isInit)
                {
                    // Set keyRow.
                    // Usa logica standard.
                    keyRow = string.Format("{0}-{1}-{2}-{3}", use.Field<string>(dataRow, "Tipo"), use.Field<Int16>(dataRow, "Anno"), use.Field<string>(dataRow, "Serie"), use.Field<int>(dataRow, "Nr"));

                    // Table names are compared case-insensitively. Headers put "-_" in the Riga
                    // slot, and headers and lines put "-_" in the subRiga slot.
                    if (string.Compare(tableName, "DocRig", true) == 0 || string.Compare(tableName, "DocRigDet", true) == 0)
                    {
                        keyRow += string.Format("-{0}", use.Field<int>(dataRow, "Riga"));
                    }
                    else
                    {
                        keyRow += "-_";
                    }

                    if (string.Compare(tableName, "DocRigDet", true) == 0)
                    {
                        keyRow += string.Format("-{0}", use.Field<int>(dataRow, "subRiga"));
                    }
                    else
                    {
                        keyRow += "-_";
                    }
                }
                else
                {
                    // On this path KeyRow stays "" and only SyncId orders rows. On the init path
                    // IdRow stays 0.
                    idRow = use.Field<long>(dataRow, "SyncId");
                }

                transactIndex.Add(new DataRowIndex()
                {
                    IdRow = idRow,
                    KeyRow = keyRow,
                    Row = dataRow,
                    Columns = dataSelect.PublishedColumns.FilterGuidAndVerRec(),
                    TableName = tableName
                });
            }
        }
    }
}

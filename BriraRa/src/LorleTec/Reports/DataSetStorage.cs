using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LorleTec.Core;

namespace LorleTec.Reports
{
  /////////////////////////////////////////////////////////////////////////////
  /// Classe helper per uno storage basato su dataset.
  /////////////////////////////////////////////////////////////////////////////
  /// <summary>
  /// Classe di uno storage di classe dataset
  /// </summary>
  public class DataSetStorage : IStorage
  {
    ////-------------------------------------------------------------------------
    /// <summary>
    /// Datatset
    /// </summary>
    private DataSet ds;
    /// <summary>
    /// Datatable
    /// </summary>
    private DataTable dt;
    /// <summary>
    /// Datarow
    /// </summary>
    private DataRow dr;
    /// <summary>
    /// Indice di riga
    /// </summary>
    private int idx;
    /// <summary>
    /// Flag se è l'ultima pagina
    /// </summary>
    private bool isLastPage;
    /// <summary>
    /// Variabili di report
    /// </summary>
    private Dictionary<string, object> variabiles;
    /// <summary>
    /// Nome della tabella
    /// </summary>
    private string rowsTableName;
    /// <summary>
    /// Pagina corrente (default=1)
    /// </summary>
    private int pageNumber = 1;

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Costruttore
    /// </summary>
    /// <param name="ds">Il dataset</param>
    /// <param name="rowsTableName">Il nome della tabella dati</param>
    ////-------------------------------------------------------------------------
    public DataSetStorage(DataSet ds, string rowsTableName)
    {
      this.ds = ds;
      this.rowsTableName = rowsTableName;
      this.dt = ds.Tables[rowsTableName];

      this.variabiles = new Dictionary<string, object>();
      Reset(true);
    }

     ////-------------------------------------------------------------------------
    /// <summary>
    /// Variabili di report
    /// </summary>
    ////-------------------------------------------------------------------------
    public IDictionary<string, object> Variabiles
    {
      get { return variabiles; }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Reset
    /// </summary>
    /// <param name="firstInitialization">Primo inizializzazione</param>
    ////-------------------------------------------------------------------------
    public void Reset(bool firstInitialization)
    {
      this.idx = 0;
      this.pageNumber = 1;
      this.isLastPage = false;

      // Advances onto row 0 right away, so after a reset the first row is already current and idx
      // is 1; an empty table leaves the row unset and idx at 1.
      NextRecord();

      // With no variables there is nothing to reinitialise, so the loop below is skipped.
      if (this.variabiles.Values.Count == 0)    return;

      // Setta le variabili ad init quando sono inizializzazione per page
      foreach (ReportVariabile v in this.variabiles.Values)
      {
        // Page variables go back to their default on every reset; report variables only on the
        // first one, so their totals carry across later resets.
        if ((v.InitializationType == ReportVariabile.InitializationTypes.Always) ||
            (firstInitialization && v.InitializationType == ReportVariabile.InitializationTypes.OnStartPrinting))
        {
          v.Value = v.DefaultValue;
        }
      }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Numero di pagina corrente
    /// </summary>
    ////-------------------------------------------------------------------------
    public int PageNumber
    {
      get { return pageNumber; }
      set { pageNumber = value; }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Trua se è la prima pagina
    /// </summary>
    ////-------------------------------------------------------------------------
    public bool IsFirstPage
    {
      get { return (pageNumber == 1);  }
    }


    ////-------------------------------------------------------------------------
    /// <summary>
    /// Trua se non è la prima pagina e non è l'ultima (per gestire Page X of AllPages)
    /// </summary>
    ////-------------------------------------------------------------------------
    public bool IsOtherPage
    {
      get { return (pageNumber > 1) && (!this.isLastPage);  }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Indica se è l'ultima pagina
    /// </summary>
   ////-------------------------------------------------------------------------
    public bool IsLastPage
    {
      get { return this.isLastPage; }
      set { this.isLastPage = value;  }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Record corrente
    /// </summary>
    ////-------------------------------------------------------------------------
    public DataRow DataRow
    {
      get { return this.dr; }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Incrementa il record
    /// </summary>
    /// <returns>Ritorna true se c'è un altro record, false se è l'ultimo</returns>
    ////-------------------------------------------------------------------------
    public bool NextRecord()
    {
      // Ultimo record
      if (this.idx >= this.dt.Rows.Count)
      {
        // idx still grows past the end, so after one failed call HasMoreRecords turns false; the
        // current row stays the last one read.
        idx++;
        return false;
      }

      // Next record
      this.dr = this.dt.Rows[idx];
      idx++;

      return true;
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Prec record
    /// </summary>
    /// <returns>Ritorna true se c'è un altro record, false se è il primo</returns>
    ////-------------------------------------------------------------------------
    public bool PrevRecord()
    {
      // Primo record
      if (this.idx <= 1)
      {
        // idx 1 means row 0 is current, so there is no earlier row to step back to.
        return false;
      }

      this.idx--;
      // CurrentRecordIndex is idx - 1, so after the decrement it gives the row before the one that
      // was current.
      this.dr = this.dt.Rows[this.CurrentRecordIndex];

      return true;
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Trua se c'è un altro record
    /// </summary>
    ////-------------------------------------------------------------------------
    public bool HasMoreRecords
    {
      get
      {
        // idx points one past the current row, so the test is "less than or equal": with 3 rows,
        // idx 3 means row 2 is current and still to be handled.
        return this.idx <= this.dt.Rows.Count;
      }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Numero records
    /// </summary>
    ////-------------------------------------------------------------------------
    public int RecordCount
    {
      get
      { 
        return this.dt.Rows.Count;
      }
    }


    ////-------------------------------------------------------------------------
    /// <summary>
    /// Current record index 0 based
    /// </summary>
    ////-------------------------------------------------------------------------
    public int CurrentRecordIndex
    {
      // idx always sits one past the current row because NextRecord reads and then increments; idx
      // 1 gives index 0.
      get { return this.idx - 1; }
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Ritorna il valore, convertito in stringa, del campo desiderato
    /// </summary>
    /// <param name="fieldname">Nome del campo</param>
    /// <param name="format">Formato campo da settare nel campo</param>
    ////-------------------------------------------------------------------------
    public string RetrieveFieldAsString(string fieldname, string format)
    {
      // The true flag makes nulls come back as type defaults, so ToString is not called on null
      // here.
      return (this.RetrieveField(fieldname, format, true)).ToString();
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Ritorna il valore del campo desiderato
    /// </summary>
    /// <param name="fieldname">Nome del campo</param>
    /// <param name="convertNullToDefault">Opzione se il valore è nguillo ritorna default</param>
     ////-------------------------------------------------------------------------
    public object RetrieveField(string fieldname, bool convertNullToDefault)
    {
      return this.RetrieveField(fieldname, null, convertNullToDefault);
    }

    ////-------------------------------------------------------------------------
    /// <summary>
    /// Ritorna il valore del campo desiderato
    /// </summary>
    /// <param name="fieldname">Nome del campo</param>
    /// <param name="format">Formato campo da settare nel campo</param>
    /// <param name="convertNullToDefault">Opzione se il valore è nguillo ritorna default</param>
    ////-------------------------------------------------------------------------
    private object RetrieveField(string fieldname, string format, bool convertNullToDefault)
    {
      try
      {
        DataTable aDt;
        DataRow aDr;
        // A name like "Table.Field" picks a table of the dataset; a plain name uses the current
        // row table. Only the first two parts are used.
        string[] arr = fieldname.Split('.');
        if (arr.Length == 1)
        {
          fieldname = arr[0];
          aDt = this.dt;
          aDr = this.dr;
        }
        else
        {
          fieldname= arr[1];
          // Ritorna la tabella e il record corretto
          if (String.Compare(arr[0], this.rowsTableName, true) == 0)
          {
            aDt = this.dt;
            aDr = this.dr;
          }
          else
          {
            try
            {
              aDt = this.ds.Tables[arr[0]];
            }
            catch (Exception ex)
            {
              throw new Exception(String.Format("Tabella inesistente '{0}.{1}'", arr[0], fieldname), ex);
            }

            if (aDt == null)
            {
              throw new Exception(String.Format("Tabella inesistente '{0}.{1}'", arr[0], fieldname));
            }
            
            // Other tables are read from their first row only; an empty table gives a null row and
            // so the type default or null.
            aDr = (aDt.Rows.Count == 0 ? null : aDt.Rows[0]);
          }          
        }
 
        // Verifica l'esistenza del campo
        if (aDt.Columns.IndexOf(fieldname) == -1)
        {
          // For a plain name arr[0] equals the field, so the message shows the main table name in
          // angle brackets.
          throw new Exception(String.Format("DataField inesistente '{0}.{1}'", arr[0] == fieldname ? "<" + dt.TableName + ">" : arr[0], fieldname));
        }

        object valore = aDr == null ? null : aDr[fieldname];

        // Ritorna null se è vuoto
        if (!convertNullToDefault && ((valore == System.DBNull.Value) || (valore == null)))
        {
          return null;
        }

        // Se è una sotto tabella
        if (aDt.Columns[fieldname].DataType == typeof(DataTable))
        {
          return aDr[fieldname];
        }

        // Conversione dei tipi
        if (aDt.Columns[fieldname].DataType == typeof(string))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? "" : null;
          }

          string retVal = (aDr[fieldname] ?? "").ToString();

          // Segnalazione a caso di un campo stringa dichiarato come data
          if (format != null)
          {
            // A string field is read as a date only when a format is given and the text has at
            // least two '/' or two '-', as in "12/03/2021".
            if (retVal.Count(c => (c == '/')) >= 2 || retVal.Count(c => (c == '-')) >= 2)
            {
              // Se avviene errore sul parse del campo lascia 
              DateTime d;
              bool ok;
              try
              {
                d = DateTime.Parse(retVal);
                ok = true;
              }
              catch
              {
                d = DateTime.MinValue;
                ok = false;
              }

              // Se la conversione funziona ritorna come data
              if (ok)
              {
                retVal = d.ToString(format);
              }
            }
          }

          return retVal;
        }


        if (aDt.Columns[fieldname].DataType == typeof(byte))
        {
          if (aDr == null)
          {
            // When there is no row, each typed branch below returns zero, false or
            // DateTime.MinValue only if convertNullToDefault is set, and null otherwise.
            return convertNullToDefault ? (byte) 0 : null;
          }
          if (format == null)
          {
            return Conversions.ToByte(aDr, fieldname);             
          }
          else
          {
            byte val = Conversions.ToByte(aDr, fieldname);
            // With a format the value comes back as a formatted string, not in its own type, so
            // callers get a different result type for the same column.
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(double))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? (double)0 : null;
          }
          if (format == null)
          {
            return Conversions.ToDouble(aDr, fieldname);             
          }
          else
          {
            double val = Conversions.ToDouble(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(short))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? (short) 0 : null;
          }
          if (format == null)
          {
            return Conversions.ToShort(aDr, fieldname);             
          }
          else
          {
            short val = Conversions.ToShort(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(int))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? 0 : null;
          }

          if (format == null)
          {
            return Conversions.ToInt(aDr, fieldname);             
          }
          else
          {
            int val = Conversions.ToInt(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(long))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? (long) 0 : null;
          }

          if (format == null)
          {
            return Conversions.ToLong(aDr, fieldname);             
          }
          else
          {
            long val = Conversions.ToLong(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(float))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? (float) 0 : null;
          }
          if (format == null)
          {
            return Conversions.ToFloat(aDr, fieldname);             
          }
          else
          {
            float val = Conversions.ToFloat(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(decimal))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? (decimal) 0 : null;
          }
          if (format == null)
          {
            return Conversions.ToDecimal(aDr, fieldname);             
          }
          else
          {
            decimal val = Conversions.ToDecimal(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(DateTime))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? DateTime.MinValue : null;
          }
          if (format == null)
          {
            return Conversions.ToDate(aDr, fieldname);             
          }
          else
          {
            DateTime val = Conversions.ToDate(aDr, fieldname);
            return val.ToString(format);
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(bool))
        {
          if (aDr == null)
          {
            return convertNullToDefault ? false : null;
          }
          if (format == null)
          {
            return Conversions.ToBool(aDr, fieldname);             
          }
          else
          {
            bool val = Conversions.ToBool(aDr, fieldname);
            // The format is not used for booleans; ToString gives "True" or "False".
            return val.ToString();
          }
        }

        if (aDt.Columns[fieldname].DataType == typeof(byte[]))
        {
          if (aDr == null)
          {
            // Binary data is never given a default; a missing row or a DBNull gives null.
            return null;
          }
          object val;
          val = aDr[fieldname];
          if (val == DBNull.Value)
          {
            val = null;
          }
          else
          {
            val = (byte[]) val;
          }
          return val;            
        }

        // Fine dei tipi
        throw new Exception(String.Format("DataField \"{0}\" tipo {1} non codificato", fieldname, aDt.Columns[fieldname].DataType.ToString()));
      }
      catch (Exception)
      {
        throw;
      }    
    }

     //-------------------------------------------------------------------------
    /// <summary>
    /// Sottoreport di uno storage
    /// </summary>
    /// <param name="fieldName">Campo del datatable</param>
    //-------------------------------------------------------------------------
    public IStorage GetSubReportStorage(string fieldName)
    {
      // Il field andrà testato in quanto durante le conversione non è sempre un datatable
      DataTable dt = this.RetrieveField(fieldName, false) as DataTable;
      IStorage storage = null;
      if (dt != null)
      {
        // The sub-table is added to a new DataSet named after the field, unless it already
        // belongs to one (for example from an earlier copy of the same row).
        DataSet ds = dt.DataSet;
        if (ds == null)
        {
          ds = new DataSet(fieldName);
          ds.Tables.Add(dt);
        }
        storage = new DataSetStorage(ds, dt.TableName);
      }
      return storage;
    }
   }
}

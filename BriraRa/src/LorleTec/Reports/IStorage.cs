/*
 * Declares the contract for a record source that a report walks: a cursor positioned by Reset,
 * NextRecord and PrevRecord, fields looked up by name, page-position flags and number, a
 * name-keyed variable dictionary, and a nested storage obtained per field name.
 */
using System.Collections.Generic;

namespace LorleTec.Reports
{
    public interface IStorage
    {
        void Reset(bool firstInitilization);
        bool NextRecord();
        bool PrevRecord();
        int RecordCount { get; }
        int CurrentRecordIndex { get; }
        bool HasMoreRecords { get;  }
        object RetrieveField(string fieldname, bool convertNullToDefault);
        int PageNumber { get; set; }
        bool IsFirstPage { get; }
        bool IsLastPage { get; set; }
        bool IsOtherPage { get; }
        IDictionary<string, object> Variabiles { get; }
        IStorage GetSubReportStorage(string fieldName);
    }
}

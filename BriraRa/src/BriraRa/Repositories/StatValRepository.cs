/*
 * Turns statistic rows stored in StatVal into report tables and into chart data. GetCommandText is
 * the shared step: from the search filters and one view it builds the SQL text and reports,
 * through out parameters, which columns carry series, label and value, which are copied into
 * StatVal properties and which build the ordering key. GetAllReport runs that SQL once per view
 * into DataSet tables. GetAll reads the rows one by one and groups StatValue items by series. Both
 * walk filters.StatViste in list order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;

using LorleTec.Core;
using One.Core;

using One.Core.Data;
using One.Core.Extensions;
using One.Repositories;

using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Searches;

namespace BriraRa.Repositories
{
    public class StatValRepository : OneRepository<StatVal, StatValKey>
    {
        /// <summary>
        /// Builds one DataTable per view. Only the SQL text from GetCommandText is used here; its
        /// out values are ignored.
        /// </summary>
        public DataSet GetAllReport(SearchStat filters)
        {
            DataSet result = new DataSet();

            foreach (StatVista vista in filters.StatViste)
            {
                string labelFieldName, valueFieldName, serieFieldName;
                List<string> selectClause, orderClause;
                string commandText = GetCommandText(filters, vista, out labelFieldName, out valueFieldName, out serieFieldName, out selectClause, out orderClause);

                using (DbCommand command = storage.CreateCommand())
                {
                    command.CommandText = commandText;
                    // The table name depends on how many tables exist already: the first is
                    // StatVal, then StatVal1, StatVal2 and so on. For example, the third view
                    // yields StatVal2, so names stay unique within the DataSet.
                    var report = storage.Execute(command, result.Tables.Count == 0 ? "StatVal" : "StatVal" + result.Tables.Count);
                    result.Tables.Add(report);
                }
            }
            return result;
        }

        public StatValRepository(OneStorage storage) : base(storage) { }

        /// <summary>
        /// Returns the rows of every view grouped by series value. Rows of different views with the
        /// same series land in the same list, and each StatValue keeps its own view. Keys are
        /// always strings, empty when a view has no series axis.
        /// </summary>
        public IDictionary<object, List<StatValue>> GetAll(SearchStat filters)
        {
            var results = new Dictionary<object, List<StatValue>>();
            // The row counter is shared by all views, so Riga keeps increasing across views: if
            // the first view yields 3 rows, the next view starts at 4.
            int riga = 0;
            // Cached axis definitions carried across rows and views, looked up again only when the
            // cached one no longer matches the current field name.
            StatVistaDefDim statVistaLabelDefDim = null;
            StatVistaDefDim statVistaValueDefDim = null;

            foreach (StatVista vista in filters.StatViste)
            {
                string labelFieldName, valueFieldName, serieFieldName;
                List<string> selectClause, orderClause;
                string commandText = GetCommandText(filters, vista, out labelFieldName, out valueFieldName, out serieFieldName, out selectClause, out orderClause);

                // Charts and plots need a value column. GetCommandText sets valueFieldName only
                // from DefVals marked x or y, so without one the view is rejected before any SQL
                // runs.
                if (vista.Tipo == TipiStat.Graph || vista.Tipo == TipiStat.Plot)
                {
                    if (string.IsNullOrEmpty(valueFieldName))
                    {
                        throw new NotSupportedException(string.Format("Grafico '{1}' ({0}) - '{3}' ({2}) non supportato, non è stato definito l'asse y dei valori", filters.Stat.Key.Cod, filters.Stat.Des, vista.Key.Cod, vista.Des));
                    }
                }

                using (DbCommand command = storage.CreateCommand())
                {
                    command.CommandText = commandText;

                    // Ordinals are resolved on the first row and then reused. They are declared
                    // per view because each view has its own SELECT list.
                    int ordinalSerieField = -1;
                    int ordinalLabelField = -1;
                    int ordinalValueField = -1;
                    int[] ordinalsValues = null;
                    int[] ordinalsOrderBy = null;

                    int[] ordinalsSelectField = null;
                    PropertyInfo[] propertyInfos = null;

                    storage.ExecuteReader(command, reader =>
                    {
                        try
                        {
                            // The callback turns the reader's current record into one StatVal
                            // wrapped in a StatValue.
                            var stat = CreateEntityInstance();

                            // read series
                            string serie;
                            // A missing series column and a NULL series value both give the empty
                            // series key.
                            if (string.IsNullOrEmpty(serieFieldName)) serie = "";
                            else
                            {
                                if (ordinalSerieField == -1) ordinalSerieField = reader.GetOrdinal(serieFieldName);
                                serie = reader.IsDBNull(ordinalSerieField) ? "" : reader.GetString(ordinalSerieField);
                            }
                            // read labels

                            string label;
                            if (string.IsNullOrEmpty(labelFieldName)) label = "";
                            else
                            {
                                if (ordinalLabelField == -1) ordinalLabelField = reader.GetOrdinal(labelFieldName);
                                label = reader.IsDBNull(ordinalLabelField) ? "" : reader.GetString(ordinalLabelField);
                                // The label definition is found case-insensitively by DesFieldName
                                // among the view's dimensions and is null when none matches. It is
                                // kept while its FieldName equals the current label field.
                                if (statVistaLabelDefDim == null || string.Compare(statVistaLabelDefDim.FieldName, labelFieldName, true) != 0)
                                    statVistaLabelDefDim = vista.DefDims.FirstOrDefault(defDim => string.Compare(defDim?.Value?.DesFieldName ?? "", labelFieldName, true) == 0)?.Value;
                            }

                            // read values
                            decimal value;
                            // Without a value column the value is 0, the same as for NULL.
                            // ResultCard views always get Val1 as the value field from
                            // GetCommandText.
                            if (string.IsNullOrEmpty(valueFieldName)) value = 0;
                            else
                            {
                                if (ordinalValueField == -1) ordinalValueField = reader.GetOrdinal(valueFieldName);
                                value = reader.IsDBNull(ordinalValueField) ? 0 : reader.GetDecimal(ordinalValueField);
                                // The value definition is found among DefVals by ValFieldName,
                                // ignoring case, and is cached the same way as the label
                                // definition.
                                if (statVistaValueDefDim == null || string.Compare(statVistaValueDefDim.FieldName, valueFieldName, true) != 0)
                                    statVistaValueDefDim = vista.DefVals.FirstOrDefault(defVal => string.Compare(defVal?.Value?.ValFieldName ?? "", valueFieldName, true) == 0)?.Value;
                            }

                            stat.Key.Az = filters.Stat.Key.Az;
                            stat.Key.CodStat = filters.Stat.Key.Cod;
                            // Pre-increment makes the first row of the first view Riga 1.
                            stat.Key.Riga = ++riga;

                            // On the first row only, each selectClause name is resolved both as a
                            // reader column and as a StatVal property of the same name, so every
                            // name listed there has to exist in both.
                            if (ordinalsSelectField == null)
                            {
                                int pos = 0;
                                ordinalsSelectField = new int[selectClause.Count];
                                propertyInfos = new PropertyInfo[selectClause.Count];
                                foreach (string item in selectClause)
                                {
                                    ordinalsSelectField[pos] = reader.GetOrdinal(item);
                                    propertyInfos[pos] = typeof(StatVal).GetProperty(item);
                                    pos++;
                                }
                            }

                            int i = 0;
                            foreach (string item in selectClause)
                            {
                                int ordinal = ordinalsSelectField[i];
                                // NULL columns are skipped, which leaves whatever value
                                // CreateEntityInstance gave the property.
                                if (!reader.IsDBNull(ordinal))
                                {
                                    object val = reader.GetValue(ordinal);
                                    try
                                    {
                                        // Direct assignment is tried first. If the reader value
                                        // does not fit the property type, for example an integer
                                        // column read into a string property, Convert.ChangeType
                                        // converts it to the property type and the assignment is
                                        // retried.
                                        propertyInfos[i].SetValue(stat, val);
                                    }
                                    catch
                                    {
                                        Type t = propertyInfos[i].PropertyType;
                                        object convertedVal = Convert.ChangeType(val, t);
                                        propertyInfos[i].SetValue(stat, convertedVal);
                                    }
                                }
                                i++;
                            }

                            // se alcuni ordinals sono a null
                            if (ordinalsValues == null)
                            {
                                // legge i campi dei valori
                                ordinalsValues = new int[8];
                                // Val1 to Val8 must be present in the result. Both queries from
                                // GetCommandText alias them this way, and GetOrdinal throws when a
                                // column is missing.
                                for (int idxField = 0; idxField < ordinalsValues.Length; idxField++)
                                    ordinalsValues[idxField] = reader.GetOrdinal(string.Format("Val{0}", idxField + 1));

                                // se sono presenti campi per l'ordinamento li legge
                                if (orderClause.Count > 0)
                                {
                                    // Order columns are resolved here, once, together with the
                                    // value columns. A leading '-' marks a descending field and is
                                    // stripped to get the column name.
                                    ordinalsOrderBy = new int[orderClause.Count];
                                    int idxOrder = 0;
                                    foreach (string needSortField in orderClause)
                                    {
                                        var fieldName = needSortField;
                                        if (needSortField.StartsWith("-"))
                                            fieldName = needSortField.Substring(1);
                                        ordinalsOrderBy[idxOrder] = reader.GetOrdinal(fieldName);
                                        idxOrder++;
                                    }
                                }
                            }

                            // NULL sums or values are read as 0.
                            stat.Val1 = reader.IsDBNull(ordinalsValues[0]) ? 0 : reader.GetDecimal(ordinalsValues[0]);
                            stat.Val2 = reader.IsDBNull(ordinalsValues[1]) ? 0 : reader.GetDecimal(ordinalsValues[1]);
                            stat.Val3 = reader.IsDBNull(ordinalsValues[2]) ? 0 : reader.GetDecimal(ordinalsValues[2]);
                            stat.Val4 = reader.IsDBNull(ordinalsValues[3]) ? 0 : reader.GetDecimal(ordinalsValues[3]);
                            stat.Val5 = reader.IsDBNull(ordinalsValues[4]) ? 0 : reader.GetDecimal(ordinalsValues[4]);
                            stat.Val6 = reader.IsDBNull(ordinalsValues[5]) ? 0 : reader.GetDecimal(ordinalsValues[5]);
                            stat.Val7 = reader.IsDBNull(ordinalsValues[6]) ? 0 : reader.GetDecimal(ordinalsValues[6]);
                            stat.Val8 = reader.IsDBNull(ordinalsValues[7]) ? 0 : reader.GetDecimal(ordinalsValues[7]);

                            //attacca le defVals agli stats perchè serviranno per assegnare il currency symbol al resultCard
                            stat.LabelStatVistaDefDim = statVistaLabelDefDim;

                            // OrderKey joins each order field's text padded to 20 characters with
                            // '_', so keys compare field by field as strings. For example, values
                            // 12 and Rossi give '12' plus 18 underscores followed by 'Rossi' plus
                            // 15. PadRight never truncates, so a value longer than 20 shifts the
                            // fields after it.
                            if (orderClause.Count > 0)
                            {
                                string key = "";
                                int i2 = 0;
                                foreach (string item in orderClause)
                                {
                                    if (item.StartsWith("-"))
                                        item.Substring(1);
                                    key += (reader.GetValue(ordinalsOrderBy[i2])?.ToString() ?? "").PadRight(20, '_');
                                    i2++;
                                }
                                stat.OrderKey = key;
                            }

                            List<StatValue> statResults;
                            // A list is created for each series the first time that series appears
                            // in the reader.
                            if (!results.TryGetValue(serie, out statResults))
                            {
                                statResults = new List<StatValue>();
                                results.Add(serie, statResults);
                            }
                            // The value definition attached is the one cached after reading this
                            // row.
                            statResults.Add(new StatValue(vista, stat, label, value, serie) { ValueStatVistaDefDim = statVistaValueDefDim });
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    });
                }
            }
            return results;
        }

        /// <summary>
        /// Builds one SELECT for a view. ResultCard views read a single ungrouped row of that view.
        /// Other views sum Val1 to Val8 grouped by the dimensions that carry an axis letter. Out
        /// parameters name the series (z), label (x or y) and value columns, the columns to copy
        /// into StatVal properties (selectClause) and the columns that build OrderKey (orderClause,
        /// with '-' for descending).
        /// </summary>
        private string GetCommandText(SearchStat filters, StatVista vista, out string labelFieldName, out string valueFieldName, out string serieFieldName, out List<string> selectClause, out List<string> orderClause)
        {
            // The base filter on company and statistic is never empty. This lets the runtime
            // filter later follow the WHERE with a plain AND.
            string where = $"StatVal.Az = {filters.Stat.Key.Az} AND StatVal.CodStat = {filters.Stat.Key.Cod}";
            string groupBy = "";
            string orderBy = "";
            string join = "";
            labelFieldName = "";
            valueFieldName = "";
            serieFieldName = "";
            string sql = "";
            selectClause = new List<string>();
            orderClause = new List<string>();
            List<string> selectFields = new List<string>();

            // The value column comes from the last DefVals entry whose XYZ is x or y, ignoring
            // case; other letters are ignored.
            foreach (var item in vista.DefVals)
            {
                if (string.Compare(item.Value.XYZ, "x", true) == 0) valueFieldName = item.Value.ValFieldName;
                else if (string.Compare(item.Value.XYZ, "y", true) == 0) valueFieldName = item.Value.ValFieldName;
            }

            //filtri a runtime
            string filterRunTime = "";
            // A runtime filter applies only where a dimension's Meta equals its field name,
            // ignoring case, and it then tests that dimension's ValFieldName. Conditions are
            // joined with AND: matches on CodAge and Zona give roughly ' CodAge = <a> AND Zona =
            // <b>'. A filter that matches no dimension is dropped.
            foreach (var searchFilter in filters.WhereClauses)
            {
                foreach (var item in vista.DefDims)
                {
                    if (string.Compare(item.Value.Meta, searchFilter.FieldName, true) == 0)
                    {
                        // Se operatore 'IN' nn usare le conversioni sui valori
                        if (searchFilter.Operator.ToLower() == "in")
                        {
                            // For IN, the value text is placed as given, so it has to be a
                            // complete SQL list on its own.
                            filterRunTime += string.Format("{0} {1} {2} {3}",
                            string.IsNullOrEmpty(filterRunTime) ? "" : " AND", item.Value.ValFieldName, searchFilter.Operator,
                            searchFilter.Value.ToString());
                        }
                        else
                        {
                            // For any other operator, the value text passes through
                            // Conversions.ToSql first.
                            filterRunTime += string.Format("{0} {1} {2} {3}",
                            string.IsNullOrEmpty(filterRunTime) ? "" : " AND", item.Value.ValFieldName, searchFilter.Operator,
                            Conversions.ToSql(searchFilter.Value.ToString()));
                        }
                    }
                }
            }

            // A dimension whose Meta is Anag.Cod or ends with .AnaCod adds an inner join to Anag
            // rows of Tipo 'C' whose Cod equals that dimension's column cast to Int. If several
            // dimensions qualify, the last one sets the join. StatVal rows without a matching Anag
            // row are dropped.
            foreach (var item in vista.DefDims)
            {
                if (string.Compare(item.Value.Meta, "Anag.Cod", true) == 0 || item.Value.Meta.EndsWith(".AnaCod", StringComparison.CurrentCultureIgnoreCase))
                    join = $"INNER JOIN Anag ON StatVal.Az = Anag.Az AND Anag.Tipo = 'C' AND CAST(StatVal.{item.Value.ValFieldName} AS Int) = Anag.Cod";
            }

            // ResultCard reads one row of this view with no grouping, so labelFieldName stays
            // empty and GetAll reads the label as ''.
            if (vista.Tipo == TipiStat.ResultCard)
            {
                selectClause.Add("CodStatVista");
                selectFields.Add("CodStatVista");
                where += $" AND CodStat = {vista.Key.CodStat.ToSql()} AND CodStatVista = {vista.Key.Cod.ToSql()}";
                // Here the runtime filter is folded into the where text before the SQL is built,
                // whereas the grouped branch appends it after the WHERE group.
                if (!string.IsNullOrEmpty(filterRunTime)) //filter
                {
                    where += " AND (" + filterRunTime + ")";
                }
                if (string.IsNullOrEmpty(valueFieldName))
                    valueFieldName = "Val1";
                sql = $"SELECT {string.Join(",", selectFields)}, ROUND(Val1, 6) as Val1, ROUND(Val2 ,6) as Val2, ROUND(Val3, 6) as Val3, ROUND(Val4, 6) as Val4, ROUND(Val5, 6) as Val5, ROUND(Val6, 6) as Val6, ROUND(Val7, 6) as Val7, ROUND(Val8, 6) as Val8 FROM StatVal";
                if (!string.IsNullOrEmpty(join)) //join
                {
                    sql += " " + join;
                }
                // LIMIT 1 keeps the first row the database returns; no ORDER BY is given.
                sql += $" WHERE {where} LIMIT 1";
            }
            else
            {
                // Dimensions with an empty XYZ stay out of the SELECT, GROUP BY and ORDER BY.
                // Grouped rows are filtered only by company and statistic, not by view.
                foreach (var defDim in vista.DefDims)
                {
                    if (!string.IsNullOrEmpty(defDim.Value.XYZ))
                    {
                        // A z dimension becomes the series and is put in front of GROUP BY and
                        // ORDER BY, so rows sort by series first wherever the dimension sits in
                        // DefDims. For example, x on CodArt/DesArt ordered by DesArt, then z on
                        // Anno, gives GROUP BY Anno,CodArt,DesArt and ORDER BY Anno,DesArt. The
                        // series is not added to orderClause.
                        if (string.Compare(defDim.Value.XYZ, "z", true) == 0)
                        {
                            // nella serie aggiungo il valore in testa
                            if (!string.IsNullOrEmpty(groupBy))
                                groupBy = "," + groupBy;

                            if (!string.IsNullOrEmpty(orderBy))
                                orderBy = "," + orderBy;

                            // asse delle serie
                            serieFieldName = defDim.Value.ValFieldName;
                            groupBy = serieFieldName + groupBy;
                            orderBy = serieFieldName + (defDim.Value.Order == OrderMode.Desc ? " DESC" : "")
                                + orderBy;
                        }
                        else //  è un campo di raggruppamento da mostrare alla fine
                        {
                            if (!string.IsNullOrEmpty(groupBy))
                                groupBy += ",";
                            if (!string.IsNullOrEmpty(orderBy))
                                orderBy += ",";

                            // Code and description are both grouped so that the description can
                            // appear in the SELECT.
                            groupBy = groupBy + defDim.Value.ValFieldName + "," + defDim.Value.DesFieldName;

                            orderBy = orderBy + defDim.Value.OrderByFieldName + (defDim.Value.Order == OrderMode.Desc ? " DESC" : "");

                            // orderClause mirrors the ORDER BY entries of non-series dimensions,
                            // with '-' marking DESC, and drives OrderKey in GetAll.
                            orderClause.Add((defDim.Value.Order == OrderMode.Desc ? "-" : "") + defDim.Value.OrderByFieldName);

                            // Both x and y make the description column the label; the last such
                            // dimension wins.
                            if (string.Compare(defDim.Value.XYZ, "x", true) == 0)
                                labelFieldName = defDim.Value.DesFieldName;
                            else if (string.Compare(defDim.Value.XYZ, "y", true) == 0)
                                labelFieldName = defDim.Value.DesFieldName;
                        }

                        //serve per fix degli errori dovuti ai null nelle decomposizioni
                        selectFields.Add("COALESCE(" + defDim.Value.ValFieldName + ", '') AS " + defDim.Value.ValFieldName);
                        selectFields.Add("COALESCE(" + defDim.Value.DesFieldName + ", '') AS " + defDim.Value.DesFieldName);

                        // selectClause holds the bare column names, which GetAll maps onto StatVal
                        // properties of the same name.
                        selectClause.Add(defDim.Value.ValFieldName);
                        selectClause.Add(defDim.Value.DesFieldName);

                        // The order column is added only if no select expression already contains
                        // its name as a substring. For example, OrderByFieldName DesArt is skipped
                        // when DesArt is already selected.
                        if (selectFields.FirstOrDefault(item => item.Contains(defDim.Value.OrderByFieldName)) == null)
                        {
                            selectFields.Add("COALESCE(" + defDim.Value.OrderByFieldName + ", '') AS " + defDim.Value.OrderByFieldName);
                            selectClause.Add(defDim.Value.OrderByFieldName);
                        }

                    }
                }

                // A grouped view needs a label axis; without any x or y dimension the view is
                // rejected.
                if (string.IsNullOrEmpty(labelFieldName))
                {
                    throw new NotSupportedException(string.Format("Grafico '{1}' ({0}) - '{3}' ({2}) non supportato, non è stato definito l'asse x delle etichette", filters.Stat.Key.Cod, filters.Stat.Des, vista.Key.Cod, vista.Des));
                }

                // DesAgente comes from the left join on TbAgenti, so rows without an agent still
                // appear, with an empty name.
                sql = $"SELECT {string.Join(",", selectFields)}, ROUND(sum(val1), 6) as Val1, ROUND(sum(val2), 6) as Val2, ROUND(sum(val3), 6) as Val3,  ROUND(sum(val4), 6) as Val4,  ROUND(sum(val5), 6) as Val5,  ROUND(sum(val6), 6) as Val6,  ROUND(sum(val7), 6) as Val7,  ROUND(sum(val8), 6) as Val8, COALESCE(TbAgenti.Des, '') as DesAgente";
                if (!string.IsNullOrEmpty(join))
                {
                    // Anag columns are selected only when the join exists, since otherwise Anag is
                    // not in FROM.
                    sql += ",COALESCE(Anag.RagSoc, '') as Ana,COALESCE(Anag.Ind, '') as Anag_Ind, COALESCE(Anag.Cap, '') as Anag_Cap, COALESCE(Anag.Citta, '') as Anag_Citta, COALESCE(Anag.Prov, '') as Anag_Prov, COALESCE(Anag.CodFis, '') as Anag_CodFis, COALESCE(Anag.ParIva, '') as Anag_ParIva, COALESCE(Anag.Tel, '') as Anag_Tel, COALESCE(Anag.Fax, '') as Anag_Fax, COALESCE(Anag.Cel, '') as Anag_Cel, COALESCE(Anag.Contatto, '') as Anag_Contatto, COALESCE(Anag.Email, '') as Anag_Email, COALESCE(Anag.WebSite, '') as Anag_WebSite, COALESCE(Anag.SiglaRic, '') as Anag_SiglaRic";
                }
                sql = string.Format(sql + " FROM StatVal LEFT JOIN TbAgenti ON StatVal.Az = TbAgenti.Az AND StatVal.CodAge = TbAgenti.Cod", string.Join(",", selectFields));
                if (!string.IsNullOrEmpty(join))
                {
                    sql += " " + join;
                }
                if (!string.IsNullOrEmpty(where))
                {
                    sql += " WHERE (" + where + ")";
                }
                // The WHERE group is always present because where is never empty, so the runtime
                // filter can follow it with AND.
                if (!string.IsNullOrEmpty(filterRunTime)) //filter
                {
                    sql += " AND (" + filterRunTime + ")";
                }
                if (!string.IsNullOrEmpty(groupBy))
                {
                    sql += " GROUP BY " + groupBy;
                }
                if (!string.IsNullOrEmpty(orderBy))
                {
                    sql += " ORDER By " + orderBy;
                }
            }

            return sql;
        }
    }
}

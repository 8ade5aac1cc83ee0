namespace One.Core.Data
{
    public enum WhereClauseTypes
    {
        /// <summary>
        /// Zero means no where clause is added.
        /// </summary>
        None = 0,
        PrimaryKey,
        Company,
        /// <summary>
        /// The company only, for callers that append the rest of the condition.
        /// </summary>
        CodAzOnly = Company
    }
}

namespace LorleTec.Reports
{
    /// <summary>
    /// The type attribute of a template field.
    /// </summary>
    public enum FieldType
    {
        Undefined = 0,
        Text,
        Data,
        Line,
        Rectangle,
        Picture,
        PageNumber,
        PrintingDateTime,
        Formula,
        Total,
        SubReport
    }
}

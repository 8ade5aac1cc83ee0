/*
 * Two barcode definition kinds; Arc and Cle are aliases equal to FixedLength and VariableLength.
 */
namespace LorleTec.Core.Utils
{
    public enum BarcodeDefinitionTypes
    {
        FixedLength = 0,
        VariableLength = 1,
        Arc = FixedLength,
        Cle = VariableLength
    }
}

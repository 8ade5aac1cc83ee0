/*
 * Validation issue subtype passing its message and user-query flag unchanged to the base.
 */
namespace One.Core.Data
{
    public class FidoValidationIssue : ValidationIssue
    {
        public FidoValidationIssue(string message, bool shouldQueryUser) : base(message, shouldQueryUser)
        {
        }
    }
}

/*
 * Three transaction scope choices; Required has the same value as Require.
 */
namespace One.Core.Data
{

    public enum TransactionScopeOption
    {
        Require,
        RequireNew,
        Suppress,
        Required = Require
    }
}

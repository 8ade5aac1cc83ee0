/*
 * Kinds of expression element; inside this namespace, Type resolves to this enum rather than
 * System.Type.
 */
namespace LorleTec.Core.Math
{

    public enum Type
    {
        Empty,
        Variable,
        Value,
        UnaryOperator,
        Operator,
        Function,
        Result,
        Bracket,
        Comma,
        Error
    }

}

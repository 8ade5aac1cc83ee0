/*
 * Evaluates a named function over any number of arguments and returns a Symbol.
 */
namespace LorleTec.Core.Math
{

    public delegate Symbol EvaluateFunctionDelegate(string name, params object[] args);
}

/*
 * Error, Info and Query return nothing, while Choice returns a Task of string, so only a choice is
 * awaited for its result.
 */
using System.Threading.Tasks;

namespace One.Core.Services
{

    public interface IMessageService
    {
        void Error(object sender, ErrorMessage args);
        void Info(object sender, DisplayMessage args);
        void Query(object sender, QueryMessage args);
        Task<string> Choice(object sender, ChoiceMessage args);
    }

}

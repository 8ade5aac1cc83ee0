/*
 * A fallback IMessageService in which each method throws NotSupportedException with the Italian
 * text "message service not configured". Any dialog request therefore fails at once until a
 * working implementation is used instead.
 */
using System;
using System.Threading.Tasks;

namespace One.Core.Services
{
    public class DefaultMessageService : IMessageService
    {
        public Task<string> Choice(object sender, ChoiceMessage args)
        {
            throw new NotSupportedException("Servizio messaggi non configurato");
        }

        public void Error(object sender, ErrorMessage args)
        {
            throw new NotSupportedException("Servizio messaggi non configurato");
        }

        public void Info(object sender, DisplayMessage args)
        {
            throw new NotSupportedException("Servizio messaggi non configurato");
        }

        public void Query(object sender, QueryMessage args)
        {
            throw new NotSupportedException("Servizio messaggi non configurato");
        }
    }
}

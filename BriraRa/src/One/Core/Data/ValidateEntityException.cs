/*
 * Defines the exception for failed entity validation, and a ValidationIssue that carries one
 * validation message with flags for asking the user and for cancelling.
 */
namespace One.Core.Data
{
    public class ValidateEntityException : EntityException
    {
        public ValidateEntityException(Entity entity) : base(entity, "Errore nella convalida dei dati. Impossibile proseguire") { }
    }

    /// <summary>
    /// Classe incapsulante un problema di convalida dei dati, con relativo messaggio e flag di definizione
    /// </summary>
    public class ValidationIssue
    {
        public string Message { get; private set; }
        public bool ShouldQueryUser { get; private set; }
        public bool Cancel { get; set; }

        /// <summary>
        /// Issues built from a message alone don't ask the user and start with Cancel true; only
        /// Cancel can be changed afterwards.
        /// </summary>
        public ValidationIssue(string message) : this(message, false, true)
        {
        }

        public ValidationIssue(string message, bool shouldQueryUser) : this(message, shouldQueryUser, true)
        {
        }

        public ValidationIssue(string message, bool shouldQueryUser, bool defaultCancelValue)
        {
            this.Message = message;
            this.ShouldQueryUser = shouldQueryUser;
            this.Cancel = defaultCancelValue;
        }
    }
}

/*
 * Message is an empty abstract base; DataMessage<T> adds a settable Data payload and a ToString
 * that prints it.
 */
namespace LorleTec.Foundations.Messages
{
    public abstract class DataMessage<T> : Message
    {
        public virtual T Data { get; set; }

        #region Methods

        public override string ToString()
        {
            return $"DataMessage: {Data}";
        }
        #endregion
    }

    public abstract class Message
    {

    }
}

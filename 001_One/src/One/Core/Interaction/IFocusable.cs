namespace One.Core.Interaction
{

    public interface IFocusable
    {

        /// <summary>
        /// The context string tells the target which focus request is meant.
        /// </summary>
        bool Focus(string context);

    }
}

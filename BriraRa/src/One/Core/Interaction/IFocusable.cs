namespace One.Core.Interaction
{

    public interface IFocusable
    {

        /// <summary>
        /// The context string tells the target which focus request is meant; callers with no
        /// particular request leave it out.
        /// </summary>
        bool Focus(string context = null);

    }
}

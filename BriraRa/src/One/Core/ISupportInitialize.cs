namespace One.Core
{
    /// <summary>
    /// Provides a mechanism for managing the initialization of a component, instances of components that depend on one another, or instances of components used by other components.
    /// </summary>
    public interface ISupportInitialize
    {
        /// <summary>
        /// Calls are expected in pairs, BeginInit first, then EndInit once initialization is done.
        /// </summary>
        void BeginInit();

        void EndInit();
    }
}

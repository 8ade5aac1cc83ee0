namespace LorleTec.Reports
{
    /// <summary>
    /// An object of the report that can be hidden and drawn.
    /// </summary>
    public interface IDrawable
    {
        bool IsVisible(IStorage storage);
        bool Render(IRender engine, IStorage storage);
    }
}

namespace LorleTec.Reports
{
    /// <summary>
    /// When an object is hidden. The omit attribute holds one of these names; any other text is a
    /// formula that hides the object when it is true.
    /// </summary>
    public enum DrawableOmit
    {
        Never,
        FirstPage,
        LastPage,
        OtherPage,
        Formula
    }
}

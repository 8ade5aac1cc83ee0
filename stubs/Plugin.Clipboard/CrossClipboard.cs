// Stand-in for Plugin.Clipboard's CrossClipboard: the device's clipboard, a text kept in memory for the run; the
// host program reads it back with GetText.
namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static IClipboard Current { get; } = new Clipboard();
    }

    public interface IClipboard
    {
        void SetText(string text);

        string GetText();
    }

    class Clipboard : IClipboard
    {
        volatile string text;

        public void SetText(string text)
        {
            this.text = text;
        }

        public string GetText()
        {
            return text;
        }
    }
}

// Stand-in for Plugin.Clipboard's CrossClipboard: the device's clipboard, which takes the app's text; no other app
// runs on this device to paste it, so the device prints what was copied.
namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static IClipboard Current { get; } = new Clipboard();
    }

    public interface IClipboard
    {
        void SetText(string text);
    }

    class Clipboard : IClipboard
    {
        public void SetText(string text)
        {
            System.Console.WriteLine($"[device] copied to the clipboard: {text}");
        }
    }
}

namespace LorleTec.Sync.Common
{
    /// <summary>
    /// The protocols of client devices that send their data in one part, beside the numbered
    /// versions 0 to 3 of the session.
    /// </summary>
    public static class ClientDeviceProto
    {
        public const int JsonProto = 100;

        public const int BinProto = 101;
    }
}

namespace LorleTec.Core.License
{
    /// <summary>
    /// A request to activate the licence of a device, sent to the licence server.
    /// </summary>
    public class LicenseActivation
    {
        public LicenseActivation(string resellerId, ProductLines productLine, string deviceId)
        {
            ResellerId = resellerId;
            ProductLine = productLine;
            DeviceId = deviceId;
        }

        public string ResellerId { get; private set; }

        public ProductLines ProductLine { get; private set; }

        public string DeviceId { get; private set; }

        public string Note { get; set; }
    }
}

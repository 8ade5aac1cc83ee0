namespace One.Forms.Services
{
    /// <summary>
    /// The preferences PreferenceService reads from the service API.
    /// </summary>
    public enum PreferenceKey
    {
        LicenseServerUrl,
    }
}

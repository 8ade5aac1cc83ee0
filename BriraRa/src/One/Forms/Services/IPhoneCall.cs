namespace One.Forms.Services
{
    /// <summary>
    /// The device's dialler.
    /// </summary>
    public interface IPhoneCall
    {
        void MakeQuickCall(string phoneNumber);
    }
}

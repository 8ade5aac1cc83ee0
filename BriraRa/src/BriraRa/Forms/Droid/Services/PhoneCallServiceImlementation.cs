using Android.Content;
using One.Forms.Services;

namespace BriraRa.Forms.Droid.Services
{
    /// <summary>
    /// Calls the number at once through the device's phone app.
    /// </summary>
    public class PhoneCallServiceImlementation : IPhoneCall
    {
        public void MakeQuickCall(string phoneNumber)
        {
            var intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + phoneNumber.Trim()));
            MainActivity.Instance.StartActivity(intent);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace One.Forms.Net
{
	/// <summary>
	/// Sends a message through the device's e-mail app (Xamarin.Essentials). Address lists may hold
	/// several addresses separated by ';' or ','.
	/// </summary>
	public static class Email
	{
		public static bool IsSupported => Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP;

		public static bool AreAttachmentsSupported => IsSupported;

		public static Task SendMessage(string to, string cc, string bcc, string subject, string body, params Attachment[] attachments)
		{
			var message = new Xamarin.Essentials.EmailMessage
			{
				Subject = subject,
				Body = body,
				To = SplitAddresses(to),
				Cc = SplitAddresses(cc),
				Bcc = SplitAddresses(bcc),
			};
			if (attachments != null && attachments.Length > 0)
				message.Attachments = attachments.Select(attachment => attachment.ToEmailAttachment()).ToList();
			return Xamarin.Essentials.Email.ComposeAsync(message);
		}

		private static List<string> SplitAddresses(string addresses)
		{
			return (addresses ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(address => address.Trim()).Where(address => address.Length > 0).ToList();
		}

		/// <summary>
		/// A file to attach; FileName is the name the recipient sees (the file's own name if not given).
		/// </summary>
		public class Attachment
		{
			public string Path { get; private set; }
			public string ContentType { get; private set; }
			public string FileName { get; private set; }

			public static Attachment From(string path, string contentType = null, string fileName = null)
			{
				return new Attachment()
				{
					Path = path,
					ContentType = contentType,
					FileName = string.IsNullOrEmpty(fileName) ? System.IO.Path.GetFileName(path) : fileName,
				};
			}

			internal Xamarin.Essentials.EmailAttachment ToEmailAttachment()
			{
				return new Xamarin.Essentials.EmailAttachment(Path, ContentType) { FileName = FileName };
			}
		}
	}
}

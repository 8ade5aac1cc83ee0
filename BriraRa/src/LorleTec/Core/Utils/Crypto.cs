/*
 * Provides static helpers for MD5 hex digests, reversible password encoding, password checks and
 * random passwords. EncodePassword puts the password's character count in front of its UTF-8
 * bytes, encrypts them with RC2 under a fixed key and IV, and returns Base64. DecodePassword
 * reverses this and uses that count to trim the result. The shared StorePlaintextPasswords flag
 * makes both calls return their input unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LorleTec.Core.Utils
{
	public class Crypto
	{
		#region Compute MD5
		public static string ComputeMD5Hash(String filename)
		{
			MD5 md5 = MD5.Create();
			StringBuilder sb = new StringBuilder();
			using (FileStream f = File.OpenRead(filename))
			{
				byte[] hash = md5.ComputeHash(f);
				foreach (byte hashByte in hash)
				{
					// "X" drops leading zeros, so byte 0x0A becomes "A" and PadLeft makes it "0A";
					// a 16-byte digest gives 32 uppercase characters.
					sb.Append(hashByte.ToString("X").PadLeft(2, '0'));
				}
			}
			return sb.ToString();
		}

		public static string ComputeDataMD5Hash(string data)
		{
			MD5 md5 = MD5.Create();
			StringBuilder sb = new StringBuilder();
			// Encoding.Unicode hashes UTF-16 little-endian bytes, so "A" is hashed as 41 00, not
			// the single UTF-8 byte 41.
			byte[] hash = md5.ComputeHash(Encoding.Unicode.GetBytes(data));
			foreach (byte hashByte in hash)
			{
				sb.Append(hashByte.ToString("X").PadLeft(2, '0'));
			}
			return sb.ToString();
		}
		#endregion

		#region Scramble - Unscramble password

        private static readonly string scrambleIV = "AAAAAAAAAAA=";
        private static readonly string scrambleKey = "AAAAAAAAAAAAAAAAAAAAAA==";

        /// <summary>
        /// Field initializers run in textual order, so the key and IV are already set here; above
        /// them, Convert.FromBase64String would get null and throw. StorePlaintextPasswords is
        /// still false at this point, so this is always the encrypted form.
        /// </summary>
        public static readonly string EmptyPassword = Crypto.EncodePassword("");
        /// <summary>
        /// Read on every encode and decode call; once set, values encoded earlier come back from
        /// DecodePassword still encoded.
        /// </summary>
        public static bool StorePlaintextPasswords = false;

        public static string EncodePassword(string password)
        {

            if (StorePlaintextPasswords)
                return password;

            // In plaintext mode null was already returned above; otherwise it is encoded like an
            // empty password.
            if (password == null)
                password = "";

            var utf8Encoder = new UTF8Encoding(); // Make a UTF8Encoding ( encode/decode Transform )
            byte[] plainBytes = utf8Encoder.GetBytes(password); // convert the password to a byte array

            // Create the cipher
            using (var rc2Provider = new RC2CryptoServiceProvider())
            using (ICryptoTransform cryptoTransform = rc2Provider.CreateEncryptor(Convert.FromBase64String(scrambleKey), Convert.FromBase64String(scrambleIV)))
            using (var memStream = new MemoryStream()) // dummy stream either read or write
            {

                using (var cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write))
                {

                    // Write the byte array to the crypto stream and flush it
                    // The array contains a 4 byte length header so that the original text can be
                    // extracted after decryption (decoding). This allows for passwords up to 
                    // 2 billion characters in length, so we should be safe here...
                    byte[] header = new byte[4];
                    // Stores the UTF-16 character count, not the UTF-8 byte count, little-endian;
                    // 300 (0x12C) gives 2C 01 00 00.
                    header[0] = (byte)(password.Length & 0xff);
                    header[1] = (byte)((password.Length >> 8) & 0xff);
                    header[2] = (byte)((password.Length >> 16) & 0xff);
                    header[3] = (byte)((password.Length >> 24) & 0xff);

                    cryptoStream.Write(header, 0, 4); // write the header
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length); // write the data
                    // Pads to the 8-byte RC2 block: "abc" is 4 + 3 = 7 bytes, so it becomes 8
                    // encrypted bytes and 12 Base64 characters.
                    cryptoStream.FlushFinalBlock(); // commit

                    // Get an array of bytes we can convert
                    byte[] cipherBytesArray = memStream.ToArray();

                    // Return it as a Base-64 string
                    return Convert.ToBase64String(cipherBytesArray);
                }
            }
        }

        /// <summary>
        /// Checks the rules in order and reports only the first one that fails; reason stays empty
        /// on success. FirstOrDefault returns '\0' when no character matches, which the == 0 tests
        /// catch. A letter that ToUpper and ToLower leave unchanged passes both case tests.
        /// </summary>
        public static bool IsStrongPassword(string password, out string reason)
        {
            bool isStrong = false;
            reason = "";

            if (string.IsNullOrEmpty(password))
            {
                reason = "password vuota";                
            }
            else if (password.Length < 6)
            {
                reason = "la password deve essere lunga almeno 6 caratteri";
            }
            else if (password.FirstOrDefault(c => char.IsDigit(c)) == 0)
            {
                reason = "la password deve contenere almeno una cifra";
            }
            else if (password.FirstOrDefault(c => char.IsLetter(c) && c.ToString().ToUpper() == c.ToString()) == 0)
            {
                reason = "la password deve contenere almeno una lettera maiuscola";
            }
            else if (password.FirstOrDefault(c => char.IsLetter(c) && c.ToString().ToLower() == c.ToString()) == 0)
            {
                reason = "la password deve contenere almeno una lettera minuscola";
            }
            else if (password.FirstOrDefault(c => char.IsPunctuation(c) || char.IsSymbol(c)) == 0)
            {
                reason = "la password deve contenere almeno un simbolo";
            }
            else
            {
                isStrong = true;
            }
            return isStrong;
        }

        public static string DecodePassword(string base64EncryptedPassword)
        {
            
            // Invalid Base64 makes Convert.FromBase64String throw FormatException.
            if (base64EncryptedPassword == null)
                return null;

            if (StorePlaintextPasswords)
                return base64EncryptedPassword;

            return Crypto.DecodePassword(Convert.FromBase64String(base64EncryptedPassword));
        }

		/// <summary>
		/// Empty input gives null; EncodePassword never returns empty output, because even ""
		/// writes the 4-byte header.
		/// </summary>
		private static string DecodePassword(byte[] encryptedPassword)
		{

			if (encryptedPassword.Length == 0)
			{
				return null;
			}
			// Make a UTF8Encoding ( encode/decode Transform )
			var utf8Encoder = new UTF8Encoding();

			// Create the cipher
			using (var rc2Provider = new RC2CryptoServiceProvider())
			using (ICryptoTransform cryptoTransform = rc2Provider.CreateDecryptor(Convert.FromBase64String(scrambleKey), Convert.FromBase64String(scrambleIV)))
			using (var memStream = new MemoryStream(encryptedPassword))
			{
				using (var cryptoStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Read))
				{
					// Read the length header
					byte[] header = new byte[4];
					cryptoStream.Read(header, 0, 4);
					int headerLength = (header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24));
					// A UTF-16 character needs at most 3 UTF-8 bytes, so count × 3 bounds the
					// data. For "abc" the buffer is 19 bytes, and the loop stops when Read returns
					// 0 after 3 bytes.
					int bytesRemaining = headerLength * 3;

					// Read the plain text contained in the array
					byte[] plainBytes = new byte[bytesRemaining + 10];
					int totalBytesRead = 0;
					int bytesRead;
					while (bytesRemaining > 0)
					{
						bytesRead = cryptoStream.Read(plainBytes, totalBytesRead, bytesRemaining);
						if (bytesRead == 0)
						{
							break;
						}
						totalBytesRead += bytesRead;
						bytesRemaining -= bytesRead;
					}
					// For data from EncodePassword, the decoded text has exactly headerLength
					// characters, so Substring keeps all of it.
					return utf8Encoder.GetString(plainBytes, 0, totalBytesRead).Substring(0, headerLength);
				}
			}
		}

        #endregion

        #region Hash password
        public static string HashPassword(string password)
        {
            byte[] pass = Conversions.ToByteArray(password);

            return Conversions.ToHexString(new MD5CryptoServiceProvider().
                ComputeHash(pass));
        }

        public static bool MatchPasswords(string passwordHashA, string passwordHashB)
        {
            // Convert the passed hex values to byte arrays for comparison
            var iA = Conversions.HexStringToBytes(passwordHashA);
            var iB = Conversions.HexStringToBytes(passwordHashB);

            // Raise error if password hashes are not 16 bytes
            if (iA.Length != 16)
            {
                // Both hashes must decode to exactly 16 bytes, the MD5 digest size, before any
                // byte is compared.
                throw new ArgumentException("Il parametro non è un hash valido",
                    "passwordA");
            }
            if (iB.Length != 16)
            {
                throw new ArgumentException("Il parametro non è un hash valido",
                    "passwordB");
            }

            // Compare the two password hashes
            var bMatch = true;
            // Stops at the first differing byte; the length checks above keep iB's indexes in
            // range.
            for (var i = 0; i < iA.Length; i += 1)
            {
                if (iA[i] != iB[i])
                {
                    bMatch = false;
                    break;
                }
            }
            return bMatch;
        }
        #endregion

        /// <summary>
        /// Makes one NextIndex draw from the 64-character set for each position; a length of 0
        /// gives "", and a negative length makes Enumerable.Repeat throw.
        /// </summary>
        public static string GeneratePassword(int length)
        {
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!?abcdefghijklmnopqrstuvwxyz";
                return new string(Enumerable.Repeat(characters, length)
                    .Select(s => s[NextIndex(random, s.Length)]).ToArray());
            }
        }

        private static int NextIndex(RandomNumberGenerator random, int count)
        {
            byte[] buffer = new byte[4];
            random.GetBytes(buffer);
            // Because 64 divides 2^32, every index is equally likely for this set; a count of 0
            // would throw DivideByZeroException.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)count);
        }
    }
}

using System;

namespace LorleTec.Foundations
{
    /// <summary>Classe copiata spiccicata da: http://stackoverflow.com/questions/20989458/c-sharp-google-authenticator-hotp-generation-failing-tests</summary>
    public static class OTP
    {
        /// <summary>Generates the password using the current time.</summary>
        public static int GeneratePassword() => GeneratePassword(DateTime.Now);

        /// <summary>Generates a time-based password.</summary>
        /// <param name="baseTime">The time on which to generate the password.</param>
        /// <returns>The time-based password.</returns>
        public static int GeneratePassword(DateTime baseTime)
        {
            // We need to base the password on the total number of seconds since
            // the epoch (midnight, Jan 1st 1970, GMT).
            // With the Google Authenticator we have 30 seconds to use the OTP.
            // We can achieve this by dividing the total seconds that have passed
            // by 30. Any number between 0 and 29 will result in the password being
            // the same, the method below is simpler..from the top 14 digits (ticks) down to
            // the millisecond is basically our base. 20130821130000
            // http://stackoverflow.com/questions/4430542/total-number-of-seconds-in-timespan-in-c
            var baseTimeString = baseTime.ToUniversalTime().ToString("yyyyMMddHHmmss");
            // When passing the string now we just take off the last digit so the whole six
            // digits are the same from second 0 through to second 29. The last digit from that point
            // forward will then change every 10 seconds. This means we now only have 10 seconds to
            // use our OTP rather then 30 but that is all that is needed as any client will be using
            // the same algorithm to generate the password.
            // http://stackoverflow.com/questions/749407/a-counter-for-authentication-after-ntp-sync
            var password = CalculateHash(baseTimeString.Substring(0, baseTimeString.Length - 1)) % 1000000;

            // The hash can be negative, and a negative value keeps its sign under %. Negating
            // makes the range 0..999999. For example, -123456 becomes 123456.
            if (password < 0)
                password = -password;

            return password;
        }

        /// <summary>Verifies If a password is still valid.</summary>
        /// <param name="password">The password to verify.</param>
        /// <param name="tolleranceInSeconds">The accepted tollerance time in seconds.</param>
        /// <returns>True if password is valid, false if otherwise.</returns>
        public static bool CheckPassword(int password, int tolleranceInSeconds) =>
            CheckPassword(password, DateTime.Now, tolleranceInSeconds);

        /// <summary>Verifies If a password is still valid.</summary>
        /// <param name="password">The password to verify.</param>
        /// <returns>True if password is valid, false if otherwise.</returns>
        public static bool CheckPassword(int password) =>
            CheckPassword(password, DateTime.Now, 30 * 60);

        /// <summary>Verifies a password.</summary>
        /// <param name="password">The password to verify.</param>
        /// <param name="baseTime">The time on which to check the password.</param>
        /// <param name="tolleranceInSeconds">The accepted tollerance time in seconds.</param>
        /// <returns>True if password is valid, false if otherwise.</returns>
        public static bool CheckPassword(int password, DateTime baseTime, int tolleranceInSeconds)
        {
            // A password of 0 is rejected outright. A negative password never matches, because
            // generated values are never negative.
            if (password == 0)
                throw new ArgumentException("Password deve essere diversa da 0", nameof(password));

            // I generator eseguono controlli ogni 20 secondi, ovvero 2 generazioni!
            // http://www.lunanode.com/doc/kb/Setting_up_Google_Auth_time_drift.html
            tolleranceInSeconds = tolleranceInSeconds / 20;

            // Each step moves 10 seconds, which is one generation window. With the default of 1800
            // seconds, 1800 / 20 = 90, so i runs from -90 to 90. That is 181 checks covering ±900
            // seconds. A tolerance under 20 checks only the current window.
            for (var i = -tolleranceInSeconds; i <= tolleranceInSeconds; i++)
            {
                if (GeneratePassword(baseTime.AddSeconds(i * 10)) == password)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Calculates the Jenkins one-at-a-time hash for a specific string input.</summary>
        /// <remarks>
        ///     <para>
        ///         <see cref="CalculateHash" /> is quite a fast method for calculating hash values in any position of the key and the average
        ///         avalanche is 50% based on the bits changing.
        ///     </para>
        ///     <para>Hash functions take input keys of arbitrary length and produce output of constant length.</para>
        ///     <para>
        ///         Jenkins OneAtATime is a hash which turns out to turn out to be the fastest non-cryptographic hash function
        ///         faster than Pearson and CRC and with a good avalanche.
        ///     </para>
        ///     <para>
        ///         <seealso cref="http://en.wikipedia.org/wiki/Jenkins_hash_function" />
        ///     </para>
        /// </remarks>
        /// <param name="data">The s.</param>
        private static int CalculateHash(string data)
        {
            // Additions and shifts overflow int and wrap only in an unchecked context. A checked
            // build would throw OverflowException here.
            int hash = 0;

            foreach (var item in data)
            {
                hash += item;
                hash += hash << 10;
                hash ^= hash >> 6;
            }

            // This final mixing runs once after the loop, so every character affects all of the
            // output bits.
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;

            return hash;
        }
    }
}

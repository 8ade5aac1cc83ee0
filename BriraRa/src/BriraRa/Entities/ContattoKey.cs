/*
 * Defines a key made of a short Az and an int code, and builds temporary keys from the first byte
 * of the configured device identifier and the current time of day.
 */
using System;
using One.Common.Entities;
using One.Core.Data;


namespace BriraRa.Entities
{
    public class ContattoKey : CompositeKeyAzCodAsInt
    {
        public ContattoKey() : this(0, 0) { }

        public ContattoKey(short az, int cod) : base(az, cod) { }

        public static ContattoKey CreateNewTempKey(short az)
        {
            byte[] b = Application.Current.Config.DeviceId.ToByteArray();
            string parte1 = b[0].ToString("X");
            string parte2 = DateTime.Now.ToString("HHmmssff");
            parte2 = int.Parse(parte2).ToString("X");
            // The device byte's hex digits come before the time's hex digits. For example, byte
            // 0x1F at 12:34:56.78 gives "1F" + "BC614E". The mask keeps the low 32 bits, so the
            // cast can give a negative int.
            ulong valore = Convert.ToUInt64(parte1 + parte2, 16);
            valore = valore & 0xffffffff;
            return new ContattoKey(az, (int)valore);
        }
    }
}

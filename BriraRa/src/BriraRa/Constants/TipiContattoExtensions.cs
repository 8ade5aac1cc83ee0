/*
 * Maps a TipiContatto value to its one-letter database code: Leads gives L, Mobile gives M, and
 * any other value throws NotSupportedException.
 */
using System;

namespace BriraRa.Constants
{
    public static class TipiContattoExtensions
    {
        public static string GetDbCod(this TipiContatto tipoContatto)
        {
            switch (tipoContatto)
            {
                case TipiContatto.Leads:
                    return "L";
                case TipiContatto.Mobile:
                    return "M";
                default:
                    throw new NotSupportedException($"Tipo Contatto '{tipoContatto}' non supportato");
            }
        }
    }
}

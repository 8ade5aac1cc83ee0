/*
 * Fills placeholder tags in text templates, either from the current profile and login or, for
 * emails, from documents, calls and payment records. The instance method replaces ${...} tokens;
 * the static overloads replace <Entity.Field> tokens. Dates are written as dd-MM-yy.
 */
using BriraRa.Entities;
using System;
using System.Linq;
using Xamarin.Forms;

namespace BriraRa.Forms
{
    class StandardStringTagsProvider : One.Core.IStringTagsProvider
    {
        /// <summary>
        /// With no current profile, ?. yields null, and Replace with a null value deletes the tag
        /// instead of filling it.
        /// </summary>
        public string SubstituteTags(string data) => data
            .Replace("${area}", Application.Current.CurrentProfile?.Area)
            .Replace("${azienda}", Application.Current.CurrentProfile?.CodAz.ToString())
            .Replace("${username}", Application.Current.LoginUsername);

        public static string ReplaceEmailTags(string data, params Documento[] docs)
        {
            // An empty array throws here; agent, customer, destination and dates come from the
            // first document only.
            Documento doc = docs[0];

            return data
                    .Replace("<TbAgente.Des>", doc.TbAgente.Des)
                    .Replace("<Anag.RagSoc>", doc.Anag.RagSoc)
                    .Replace("<AnagDest.RagSoc>", doc.AnagDest.RagSoc)
                    .Replace("<DocTes.Key>", docs.Length == 1 ? 
                                             string.Format("{0} {1}/{2}", doc.TbDocTipo.Des, doc.Key.Nr, doc.Key.Serie) :
                                             string.Join(", ", from item in docs select string.Format("{0} {1}/{2}", item.TbDocTipo.Des, item.Key.Nr, item.Key.Serie)))
                    .Replace("<DocTes.Data>", string.Format("{0:dd-MM-yy}", doc.Data))
                    .Replace("<DocTes.DataCons>", string.Format("{0:dd-MM-yy}", doc.DataCons));
        }

        /// <summary>
        /// The call number is written with ToString, with no type or series prefix.
        /// </summary>
        public static string ReplaceEmailTags(string data, Chiamata chiamata)
        {
            return data
                    .Replace("<TbAgente.Des>", chiamata.Agente.Des)
                    .Replace("<Anag.RagSoc>", chiamata.Anag.RagSoc)
                    .Replace("<Chiamata.Key>", chiamata.Key.Nr.ToString())
                    .Replace("<Chiamata.Data>", string.Format("{0:dd-MM-yy}", chiamata.Data));
        }

        public static string ReplaceEmailTags(string data, params ScadenPag[] scadenPags)
        {
            ScadenPag scadenPag = scadenPags[0];
            // The total spans every payment, so 10.50 and 4.50 give 15.00, while
            // <ScadenPag.ImpPag> shows only the first.
            decimal totpag = scadenPags.Sum(item => item.ImpPag);

            return data
            .Replace("<TbAgente.Des>", scadenPag.TbAgente.Des)
            .Replace("<Anag.RagSoc>", scadenPag.Anag.RagSoc)
            .Replace("<ScadenPag.Key>", scadenPag.Key.Nr.ToString())
            .Replace("<ScadenPags.Count>", scadenPags.Length.ToString())
            .Replace("<ScadenPags.TotPag>", totpag.ToString())
            .Replace("<ScadenPag.ImpPag>", scadenPag.ImpPag.ToString())
            .Replace("<ScadenPag.DataPag>", string.Format("{0:dd-MM-yy HH:mm:ss}", scadenPag.DataPag));
        }
    }
}

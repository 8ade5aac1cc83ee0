/*
 * Numbers the product lines; BriraRa and Retail are obsolete and their messages name other
 * members, and no member has value 6.
 */
using System;

namespace LorleTec.Core.License
{
    public enum ProductLines
    {
        [Obsolete("Usare Mobile")]
        BriraRa = 1,
        Mobile = 2,
        [Obsolete("Usare MapManager - modulo retail")]
        Retail = 3,
        PrivacyNet = 4,
        OnePrivacy = 5,
        MapManager = 7,
        One = 8,
        Personalizzati = 99,
    }
}

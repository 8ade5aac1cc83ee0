/*
 * Defines a three-part key, company field Az plus CodArt and CodUm, using default reference
 * equality and hashing.
 */
using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    public class ArticoliUmKey
    {
        [KeyProperty(IsCompanyField = true)]
        public Int16 Az { get; set; }
        
        [KeyProperty]
        public string CodArt { get; set; }
        
        [KeyProperty]
        public string CodUm { get; set; }
    }   
}

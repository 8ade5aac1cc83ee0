/*
 * Plain data holder for a document line with a fixed key; its auto-properties raise no change
 * notifications despite the observable base.
 */
using System;
using LorleTec.Foundations;

namespace BriraRa.Entities
{
    public class DocRigInfo : ObservableObject
    {
        public DocRigInfo()
        {
        }

        public DocRigKey Key { get; } = new DocRigKey();

        public DateTime Data { get; set; }

        public DateTime DataCons { get; set; }

        public string CodUmMag { get; set; }

        public decimal QtaMag { get; set; }

        public bool Bozza { get; set; }
    }
}

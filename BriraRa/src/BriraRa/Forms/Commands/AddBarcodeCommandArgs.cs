using System;
using BriraRa.Entities;
using LorleTec.Core.Utils;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// A scanned barcode that names an article with a lot or a quantity, and what to do once its
    /// row is in the cart.
    /// </summary>
    internal class AddBarcodeCommandArgs
    {
        public CodeDefinitions ParsedBarcode { get; set; }

        public Action<DocRig> OnCommandCompleted { get; set; }
    }
}

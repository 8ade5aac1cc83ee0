/*
 * Keeps a shopping cart in step with a backing Documento, whose rows mirror the cart items one to
 * one. The constructor first copies each existing document row into a CartItem. It then subscribes
 * to Items.CollectionChanged, so that any later add, remove, replace or reset on Items creates or
 * deletes the matching DocRig in the document. StoreCartItemValues does the copy in the other
 * direction, from item to row, and links the two. Totals are read from the document, not summed
 * from Items.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using One.Common.Entities;
using One.Core;
using One.Core.Data;
using One.Core.Services;
using BriraRa.Constants;

#endregion

namespace BriraRa.Entities
{
    /// <summary>
    /// Carrello
    /// </summary>
    public class Cart : OneEntity
    {
        /// <summary>
        /// Raised only through OnDisplayMessage.
        /// </summary>
        public event EventHandler<MessageEventArgs> DisplayMessage;

        /// <summary>
        /// Elementi del carrello
        /// </summary>
        public ObservableCollection<CartItem> Items { get; private set; }

        /// <summary>
        /// Documento
        /// </summary>
        public Documento Documento { get; private set; }

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        private Cart()
        {
        }


        /// <summary>
        /// Constructor with specified document
        /// </summary>
        /// <param name="documento">Document backing the cart</param>
        public Cart(Documento documento)
        {
            // Any password request from the document is answered as not valid, and requests to
            // show customer notes are handled by doing nothing.
            documento.UserPassword += (string message, out bool valid) =>
            {
                valid = false;
            };
            documento.VisNoteCliente += new DocTes.OnVisNoteCliente((tipo, nota, anatipo, anacod) =>
            {
            });

            // Items is filled before the CollectionChanged handler is attached, so these initial
            // adds do not create a second row for rows already in the document.
            Items = new ObservableCollection<CartItem>();
            int i = 0;
            foreach(DocRig dr in documento.Rows)
            {
                // Each item keeps a reference to its source row in DocRig, which the Remove and
                // Replace branches later use to delete exactly that row.
                CartItem cartItem = new CartItem(dr.Articolo);
                cartItem.Key.Cod = dr.CodArt;
                cartItem.CodUmDoc = dr.CodUm;
                cartItem.QtaDoc = dr.Qta;
                cartItem.QtaMag = dr.QtaMag;
                cartItem.Prz = dr.Prz;
                cartItem.Sco1 = dr.Sco1;
                cartItem.Sco2 = dr.Sco2;
                cartItem.Sco3 = dr.Sco3;
                cartItem.Sco4 = dr.Sco4;
                cartItem.Sco5 = dr.Sco5;
                cartItem.Sco6 = dr.Sco6;

                cartItem.DocRig = dr;
                Items.Add(cartItem);
                i++;
            }
            
            // From here on, changes to Items drive the document: new items get fresh rows, and
            // dropped items lose theirs and are detached from this cart.
            Items.CollectionChanged += (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            {

                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:

                        foreach (CartItem ci in e.NewItems)
                        {
                            ci.Parent = this;

                            DocRig dr = Documento.NewRow();
                            StoreCartItemValues(ci, dr);
                            // If the document refuses the row, the handler throws, and the
                            // exception surfaces from the Items call that triggered the change.
                            if (!Documento.AddRow(dr))
                                throw new WarningException("**norowsave**");
                        }


                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

                        foreach (CartItem ci in e.OldItems)
                        {
                            // Items with no linked row are only detached, and nothing is deleted
                            // from the document for them.
                            if (ci.DocRig != null)
                                Documento.DeleteRow(ci.DocRig);
                            ci.DocRig = null;
                            ci.Parent = null;
                        }
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:

                        foreach (CartItem ci in e.OldItems)
                        {
                            if (ci.DocRig != null)
                                Documento.DeleteRow(ci.DocRig);
                            ci.DocRig = null;
                            ci.Parent = null;
                        }

                        foreach (CartItem ci in e.NewItems)
                        {
                            ci.Parent = this;

                            DocRig dr = Documento.NewRow();
                            StoreCartItemValues(ci, dr);
                            documento.AddRow(dr);
                        }

                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        {
                            // The rows are copied to a separate list first, so DeleteRow is never
                            // called while Documento.Rows is itself being enumerated.
                            var rows = new System.Collections.Generic.List<DocRig>();
                            foreach (DocRig row in Documento.Rows)
                                rows.Add(row);
                            foreach (DocRig row in rows)
                                Documento.DeleteRow(row);
                        }
                        break;

                    default:
                        break;
                }
            };
            // The handler above reads this property, which is assigned before the constructor
            // returns, so every change made after construction finds it set.
            this.Documento = documento;
        }
        #endregion

        #region Class properties


        /// <summary>
        /// The total comes from the document, so it reflects the document's own calculation rather
        /// than a sum over the cart items.
        /// </summary>
        public decimal TotalValues
        {
            get
            {
                return Documento.Totale;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This links the item to the destination row, then copies the code, unit, quantities,
        /// price and six discounts from the item into the row. It is the reverse of the copy the
        /// constructor makes from rows into items.
        /// </summary>
        public void StoreCartItemValues(CartItem cartItemSource, DocRig docRigDest)
        {
            cartItemSource.DocRig = docRigDest;

            docRigDest.CodArt = cartItemSource.Key.Cod;
            docRigDest.CodUm = cartItemSource.CodUmDoc;
            docRigDest.Qta = cartItemSource.QtaDoc;
            docRigDest.QtaMag = cartItemSource.QtaMag;
            docRigDest.Prz = cartItemSource.Prz;
            docRigDest.Sco1 = cartItemSource.Sco1;
            docRigDest.Sco2 = cartItemSource.Sco2;
            docRigDest.Sco3 = cartItemSource.Sco3;
            docRigDest.Sco4 = cartItemSource.Sco4;
            docRigDest.Sco5 = cartItemSource.Sco5;
            docRigDest.Sco6 = cartItemSource.Sco6;

        }

        #endregion

        #region " Protected Methods"

        /// <summary>
        /// Risalente tutta la gerarchia di eventi di tipo: OnEventName
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDisplayMessage(MessageEventArgs e)
        {
            // The event is raised only when at least one handler is subscribed.
            if (DisplayMessage != null)
                DisplayMessage(this, e);
        }
        #endregion
    }
}

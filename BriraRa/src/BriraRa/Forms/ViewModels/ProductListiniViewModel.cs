using BriraRa.Entities;
using BriraRa.Repositories;
using One.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The price lists valid today for an article: the customer's own and the generic ones, the
    /// generic ones limited to the given codes when a list of codes is given.
    /// </summary>
    public class ProductListiniViewModel : ViewModel
    {
        public ProductListiniViewModel(Articolo articolo, Anag anag, IEnumerable<string> codListsFromAnag)
        {
            DesArt = articolo.Des;

            var listini = new ListiniRepository(Application.Current.One).GetAllValid(articolo.Key, anag?.Key);
            if (codListsFromAnag != null)
                listini = listini.Where(listino => listino.Key.AnaCod != 0 || codListsFromAnag.Contains(listino.Key.Cod));

            ListiniViewModelCollection = listini.Select(listino => new ListinoViewModel(listino)).ToList();
        }

        public string DesArt { get; private set; }

        public IList<ListinoViewModel> ListiniViewModelCollection { get; private set; }

        public bool IsEmpty => ListiniViewModelCollection.Count == 0;

        public bool IsNotEmpty => !IsEmpty;
    }
}

/*
 * Lists the equipment serial records linked to a customer record. The page model loads every
 * Matricola for the given Anag key through the repository and wraps each one in an
 * AttrezzaturaViewModel inside a fresh observable collection. Each row model reads straight from
 * its Matricola and formats the reference document's date and identifiers for display, using blank
 * text when no reference is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BriraRa.Entities;
using One.ViewModels;
using BriraRa.Repositories;
using Xamarin.Forms;
using One.Forms.ViewModels;

namespace BriraRa.Forms.ViewModels
{
	public class AttrezzaturaBrowserPageViewModel : ViewModel
    {
        Xamarin.Forms.INavigation navigation;
        Anag anag;

        public bool HasAttrezzatura
        {
            get
            {
                // Each read of this property reloads from the repository and swaps in a new
                // collection before counting.
                RefreshView();
                // A null collection compares as false, so this reads false for both null and
                // empty.
                return Attrezzatura?.Count > 0;
            }
        }
        private ObservableCollection<AttrezzaturaViewModel> attrezzatura = new ObservableCollection<AttrezzaturaViewModel>();

        public ObservableCollection<AttrezzaturaViewModel> Attrezzatura
        {
            get { return attrezzatura; }
            private set
            {
                SetAndNotifyIfChanged(ref attrezzatura, value);
            }
        }

        public AttrezzaturaBrowserPageViewModel(Xamarin.Forms.INavigation navigation, Anag anag) :
            base()
        {
            this.navigation = navigation;
            this.anag = anag;

            RefreshView();
        }

        internal void RefreshView()
        {
            // A null anag passes a null key to GetAll.
            IEnumerable<Matricola> matr = (from m in new MatricoleRepository(Application.Current.One).GetAll(anag?.Key) select m);
            List<AttrezzaturaViewModel> newList = new List<AttrezzaturaViewModel>();
            foreach (Matricola matricola in matr)
            {
                newList.Add(new AttrezzaturaViewModel(matricola));
            }
            // A new collection replaces the old one rather than being edited in place, so bound
            // views get one change notification.
            Attrezzatura = new ObservableCollection<AttrezzaturaViewModel>(newList);
        }
    }

    public class AttrezzaturaViewModel 
    {
        private Matricola matricola;
        public AttrezzaturaViewModel(Matricola matricola) : base()
        {
            this.matricola = matricola;
        }

        public string CodArt
        {
            // Exposes the serial code, not an article code, under this name.
            get { return matricola.Key.CodMatr; }
        }

        public string Des
        {
            get { return matricola.Des; }
        }

        public string RifDocData
        {
            get
            {
                // Any year up to 1900 counts as no date and shows blank.
                if(matricola.RifDocData.Year <= 1900)
                {
                    return "";
                } else
                {
                    return matricola.RifDocData.ToShortDateString();
                }
            }
        }

        public string RifDoc
        {
            get
            {
                string txt = "";
                // Both number and year must be positive; otherwise the text is empty.
                if (matricola.RifDocNum > 0 && matricola.RifDocAnno > 0)
                {
                    string estremi = matricola.RifDocNum.ToString();

                    // A series that is blank after trimming is left out: number 45 with series "B"
                    // gives "45/B", with series " " gives "45".
                    if(!string.IsNullOrEmpty(Convert.ToString(matricola.RifDocSerie).Trim()) )
                    {
                        estremi = estremi + "/" + matricola.RifDocSerie;
                    }
                    
                    // Gives e.g. "X nr. 45/B", or "n.d. nr. 45/B" when the type has no short
                    // description.
                    txt = string.Format("{0} nr. {1}", string.IsNullOrEmpty(matricola.TbDocTipo.DesSint) ? "n.d." : matricola.TbDocTipo.DesSint, estremi);
                }
                return txt;
            }
        }

    }


}

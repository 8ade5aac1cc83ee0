namespace BriraRa.Forms.ViewModels
{
    using BriraRa.Entities;
    using System.Windows.Input;
    using One.ViewModels;

    /// <summary>
    /// Rappresenta il view model delle opzioni di salvataggio o di stampa per un documento.
    /// </summary>
    public class SaveOptionsViewModel : ViewModel
    {
        #region Proprietà

        /// <summary>
        /// Descrizione del tipo di documento.
        /// </summary>
        public string TbDocTipoDes { get; private set; }

        /// <summary>
        /// Indica se il documento è fiscale o meno
        /// </summary>
        public bool DocFiscal { get; private set; }

        /// <summary>
        /// Indica se il documento è presente oppure no sul db
        /// </summary>
        public bool DocExists { get; private set; }

        /// <summary>
        /// Indica se il documento è sospeso.
        /// </summary>
        public bool DocSuspended { get; private set; }

        /// <summary>
        /// Ottiene il comando di salvataggio.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Ottiene il comando di salvataggio senza uscita dalla pagina/documento.
        /// </summary>
        public ICommand SaveWithoutExitCommand { get; private set; }

        /// <summary>
        /// Ottiene il comando di stampa.
        /// </summary>
        public ICommand PrintCommand { get; private set; }

        /// <summary>
        /// Ottiene il comando di email.
        /// </summary>
        public ICommand EmailCommand { get; private set; }

        /// <summary>
        /// Ottiene il comando di sospendi.
        /// </summary>
        public ICommand SuspendCommand { get; private set; }
        #endregion

        #region Costruttori e distruttori

        /// <summary>
        /// Costruttore della classe <see cref="SaveOptionsViewModel"/>.
        /// </summary>
        /// <param name="tbDocTipo">Tipo del documento.</param>
        /// <param name="saveCommand">Comando di salvataggio.</param>
        /// <param name="printCommand">Comando di stampa.</param>
        /// <param name="emailCommand">Comando di email.</param>
        /// <param name="suspendCommand">Comando di sospensione.</param>
        public SaveOptionsViewModel(TbDocTipo tbDocTipo, bool docExists, bool docSuspended, ICommand saveCommand, ICommand printCommand, ICommand emailCommand, ICommand suspendCommand, ICommand saveWithoutExitCommand)
        {
            this.TbDocTipoDes = tbDocTipo.Des;
            // Fiscal documents can never be suspended; see ShowSuspend.
            this.DocFiscal = tbDocTipo.IsFiscal();
            this.DocExists = docExists;
            this.DocSuspended = docSuspended;
            // StorePdf starts false, so ShowSuspend depends at first only on the command and on
            // DocFiscal.
            this.StorePdf = false;

            this.SaveCommand = saveCommand;
            this.PrintCommand = printCommand;
            this.EmailCommand = emailCommand;
            this.SuspendCommand = suspendCommand;

            // A null command means the corresponding option is not offered. IsEditable and the
            // availability flags test for null.
            this.SaveWithoutExitCommand = saveWithoutExitCommand;

            // Checked once at construction. A template file added later does not enable printing
            // for this dialog.
            this.reportTemplateExists = System.IO.File.Exists(Application.Current.GetReportTemplateFilename(tbDocTipo.Key.Cod));
        }
        #endregion
        
        #region Campi

        /// <summary>
        /// Indica se il documento deve essere salvato in formato pdf.
        /// </summary>
        private bool storePdf;
        private bool reportTemplateExists;

        #endregion
        #region Proprietà

        /// <summary>
        /// Ottiene o imposta un valore indicante se il documento deve essere salvato in formato pdf.
        /// </summary>
        public bool StorePdf
        {
            get { return this.storePdf; }
            set 
            {
                // ShowSuspend is notified on every assignment, even when the value is unchanged,
                // because it reads storePdf directly.
                SetAndNotifyIfChanged(ref storePdf, value);
                this.NotifyPropertyChanged(() => ShowSuspend);
            }
        }

        /// <summary>
        /// A missing save command makes the dialog print-only, which also changes LabelMessageText.
        /// </summary>
        public bool IsEditable
        {
            get { return SaveCommand != null; }
        }

        public bool ShowSuspend
        {
            // Suspending is hidden for fiscal documents and whenever a PDF is to be stored.
            get { return SuspendCommand != null && !DocFiscal && !storePdf; }
        }

        /// <summary>
        /// Ottiene il valore indicante se è disponibile il salvataggio e la stampa.
        /// </summary>
        public bool IsSaveAndPrintAvailable
        {
            get { return this.IsEditable && this.IsPrintAvailable; }
        }
        
        /// <summary>
        /// Ottiene il valore indicante se è disponibile il salvataggio e la email.
        /// </summary>
        public bool IsSaveAndEmailAvailable
        {
            // Save-and-email needs both an editable document and an email command. It does not
            // require a report template, unlike printing.
            get { return this.IsEditable && this.IsNoSaveAndEmailAvailable; }
        }

        /// <summary>
        /// Ottiene il valore indicante se è disponibile la email senza salvataggio.
        /// </summary>
        public bool IsNoSaveAndEmailAvailable
        {
            get { return this.EmailCommand != null; }
        }

        /// <summary>
        /// Ottiene il valore indicante se è disponibile la stampa di per il tipo di documento.
        /// </summary>
        public bool IsPrintAvailable
        {
            // A print command alone is not enough; the template file for the document type must
            // also exist on the device.
            get { return this.PrintCommand != null && this.reportTemplateExists; }
        }

        /// <summary>
        /// Ottiene il testo del messaggio.
        /// </summary>
        public string LabelMessageText
        {
            get 
            {
                // " nuovo" is added only for documents not yet on the database, for example
                // "Salvare il nuovo documento "Ordine"?".
                if (this.IsEditable)
                    return $"Salvare il{(DocExists ? "" : " nuovo")} documento \"{this.TbDocTipoDes}\"?";
                else
                    return $"Stampare il documento \"{this.TbDocTipoDes}\" ?";
            }
        }

        /// <summary>
        /// Ottiene il testo dell'etichetta per l'opzione di salvataggio.
        /// </summary>
        public string LabelSalvaText
        {
            get
            {
                // A suspended document is confirmed rather than saved, so the save labels change
                // while the commands stay the same.
                if (this.DocSuspended)
                    return "Conferma documento sospeso";
                
                return "Salva";
            }
        }

        public string LabelSalvaAndContinuaText
        {
            get { return "Salva senza uscire"; }
        }


        /// <summary>
        /// Ottiene il testo dell'etichetta per l'opzione di salvataggio e stampa.
        /// </summary>
        public string LabelSalvaAndStampaText
        {
            get 
            {
                if (this.DocSuspended)
                    return "Conferma e Stampa";
                
                return "Salva e Stampa"; 
            }
        }

        /// <summary>
        /// Ottiene il testo dell'etichetta per l'opzione di salvataggio e email.
        /// </summary>
        public string LabelSalvaAndEmailText
        {
            get
            {
                if (this.DocSuspended)
                    return "Conferma e Invia con Email";

                return "Salva e Invia con Email";
            }
        }

        /// <summary>
        /// Ottiene il testo dell'etichetta per l'opzione di email.
        /// </summary>
        public string LabelNoSalvaAndEmailText
        {
            get { return "Invia con Email"; }
        }

        /// <summary>
        /// Ottiene il testo dell'etichetta per l'opzione di stampa.
        /// </summary>
        public string LabelNoSalvaAndStampaText
        {
            get { return "Stampa"; }
        }

        /// <summary>
        /// Ottiene il testo dell'etichetta per l'opzione di sospensione.
        /// </summary>
        public string LabelSospendiText
        {
            get
            {
                // For an already suspended document this option keeps it suspended while saving
                // changes.
                if (this.DocSuspended)
                    return "Salva e lascia sospeso";

                return "Sospendi";
            }
        }
        #endregion
    }

}

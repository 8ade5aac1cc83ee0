/*
 * Three options common to One applications: the number of decimals of quantities, prices and
 * amounts. Each is backed by a field that starts at 2. A setter stores through
 * OptionsBase.WriteValue only when the value changes, and WriteValue skips that store while Read
 * is setting the values. KeyName, Fam and the storage come from the derived classes.
 */
using One.Repositories;

namespace One.Options
{
    /// <summary>
    /// The options of every One application: the number of decimals of quantities, prices and
    /// amounts.
    /// </summary>
    public abstract class OneOptions : OptionsBase
    {
        private int nrDecQta = 2;
        private int nrDecPrz = 2;
        private int nrDecImp = 2;

        protected OneOptions(OneStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// The attribute's DefaultValue is what Read and ResetValues give the property when no
        /// usable row exists.
        /// </summary>
        [Option("Decimali quantità", DefaultValue = 2)]
        public int NrDecQta
        {
            get => nrDecQta;
            set
            {
                // Assigning the value the property already has stores nothing. nameof passes the
                // property name that WriteValue uses to find the attribute.
                if (nrDecQta != value)
                {
                    nrDecQta = value;
                    WriteValue(nrDecQta, nameof(NrDecQta));
                }
            }
        }

        [Option("Decimali prezzi", DefaultValue = 2)]
        public int NrDecPrz
        {
            get => nrDecPrz;
            set
            {
                if (nrDecPrz != value)
                {
                    nrDecPrz = value;
                    WriteValue(nrDecPrz, nameof(NrDecPrz));
                }
            }
        }

        [Option("Decimali importi", DefaultValue = 2)]
        public int NrDecImp
        {
            get => nrDecImp;
            set
            {
                if (nrDecImp != value)
                {
                    nrDecImp = value;
                    WriteValue(nrDecImp, nameof(NrDecImp));
                }
            }
        }
    }
}

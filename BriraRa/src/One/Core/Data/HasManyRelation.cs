using System;
using System.Collections.Generic;

namespace One.Core.Data
{
    /// <summary>
    /// The related entities of a one-to-many link, read on first use and kept until Reset.
    /// </summary>
    public class HasManyRelation<T>
    {
        private readonly Func<IList<T>> load;
        private IList<T> value;

        public HasManyRelation(Func<IList<T>> load)
        {
            this.load = load;
        }

        public IList<T> Value
        {
            get
            {
                if (value == null)
                    value = load();
                return value;
            }
        }

        public void Reset()
        {
            value = null;
        }
    }
}

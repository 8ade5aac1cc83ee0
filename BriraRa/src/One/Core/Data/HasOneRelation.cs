using System;

namespace One.Core.Data
{
    /// <summary>
    /// A related entity read on first use and kept until Reset, which the owner calls when the
    /// foreign key changes.
    /// </summary>
    public class HasOneRelation<T>
    {
        private readonly Func<T> load;
        private T value;
        private bool loaded;

        public HasOneRelation(Func<T> load)
        {
            this.load = load;
        }

        public T Value
        {
            get
            {
                if (!loaded)
                {
                    value = load();
                    loaded = true;
                }
                return value;
            }
        }

        public void Reset()
        {
            loaded = false;
            value = default(T);
        }
    }
}

/*
 * Supplies a value field's value by asking the storage for the field with the same name, passing
 * on whether a null should become a default.
 */
namespace LorleTec.Reports
{
    class DataField : ValueField
    {
        public DataField(Section parentsection) : base(parentsection) { }

        protected override object GetValue(IStorage storage, bool convertNullToDefault)
        {
            return storage.RetrieveField(name, convertNullToDefault);
        }
    }
}

/*
 * A field, operator and value triple used for filtering. The operator defaults to "=", which the
 * two-argument constructor keeps.
 */
namespace BriraRa.Searches
{
	public class WhereClause
	{
		public string FieldName { get; set; }

		public object Value { get; set; }

		public string Operator { get; set; } = "=";

		public WhereClause()
		{
		}

		public WhereClause(string fieldName, string oper, object value)
		{
			this.FieldName = fieldName;
			this.Operator = oper;
			this.Value = value;
		}

		public WhereClause(string fieldName, object value)
		{
			this.FieldName = fieldName;
			this.Value = value;
		}
	}
}

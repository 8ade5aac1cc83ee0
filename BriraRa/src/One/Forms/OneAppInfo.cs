/*
 * Holds the application name set at construction, plus an editable description and diagnostic
 * email address.
 */
using One.Forms;

namespace One.Forms {
	public class OneAppInfo {
		public string Name { get; private set; }
		public string Description { get; set; } = "";
		public string DiagnosticEmailAddress { get; set; } = "support@helpdesk.example";

		public OneAppInfo(string name) {
			this.Name = name;
		}

	}
}

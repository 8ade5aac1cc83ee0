/*
 * Plain data holder for a group's id, title, subtitle and image name, with no checks on any value.
 */
namespace BriraRa.Entities
{
	public class GruppiMerc
	{
		string id;
		public string Id { get { return id; } set { id = value; } }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string NomeImmagine { get; set; }

		public GruppiMerc()
		{

		}

        /// <summary>
        /// Title "A" with Id "7" gives "A (7)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Title, Id);
        }
    }
}

namespace LorleTec.Reports.Engine
{
    public class PrintOptions
    {
        /// <summary>
        /// Number of copies; zero or less prints one.
        /// </summary>
        public int Copie { get; set; } = 1;
    }
}

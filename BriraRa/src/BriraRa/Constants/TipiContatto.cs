namespace BriraRa.Constants
{
    /// <summary>
    /// Kind of contact; GetDbCod gives the code stored in Contatti.Tipo.
    /// </summary>
    public enum TipiContatto
    {
        Leads,
        Mobile
    }
}

namespace BriraRa.Constants
{
    /// <summary>
    /// Which payments due an agent sees; the agent's PrivVisSca holds the value. Level 0 shows only
    /// the agent's own dues, 2 shows all of them (with a toggle back to the agent's own).
    /// </summary>
    public enum FiltroScadenze : byte
    {
        SoloAgente = 0,
        AgenteESubAgente = 1,
        Tutte = 2,
        Agente = SoloAgente,
        Anagrafica = Tutte
    }
}

namespace App.RaceResults
{
    /// <summary>
    /// The kind a DuelReplayAttribute is declared with; no member of the code names one yet.
    /// </summary>
    public enum cV
    {
    }
}

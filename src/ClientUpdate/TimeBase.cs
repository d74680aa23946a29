namespace ClientUpdate
{
	/// <summary>
	/// Which clock an ElapsedTimer reads: real time, or game time that follows Time.timeScale.
	/// </summary>
	public enum TimeBase
	{
		REALTIME,
		GAMETIME
	}
}

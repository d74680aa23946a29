/// <summary>
/// Holds XML-loaded track schedule entries whose start and end are milliseconds since the Unix
/// epoch, exposed as local dates. IsEnabled becomes true whenever the Logger.A debug flag check
/// returns true.
/// </summary>
public class XmlTrackActivatorEntry
{
	public int Id;
	public int TrackId;
	public int WeatherId;
	public int QualificationThreshold;
	public int RaceClass;
	public long StartTime;
	public long EndTime;
	public bool IsQualifier;
	public bool Enabled;
	
	
	/// <summary>
	/// Unix epoch base for the dates; as a private field, XmlSerializer does not write it.
	/// </summary>
	System.DateTime	 			MIN = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
	
	[System.Xml.Serialization.XmlIgnore]
	public System.DateTime LocalStartDate { get { return MIN.AddMilliseconds( StartTime ).ToLocalTime(); } }
	
	[System.Xml.Serialization.XmlIgnore]
	public System.DateTime LocalEndDate { get { return MIN.AddMilliseconds( EndTime ).ToLocalTime(); } }
	
	public bool IsEnabled { get { return Core.Logger.A(App2.DebugFlags.aas) ? true : Enabled; } }
}
public class XmlTrackActivator
{
	[System.Xml.Serialization.XmlArray]
	public XmlTrackActivatorEntry[] Tracks;
}

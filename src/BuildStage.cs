/// <summary>
/// When a preprocessing step or file mapping of a package runs during a build.
/// </summary>
public enum BuildStage {
	Default
}

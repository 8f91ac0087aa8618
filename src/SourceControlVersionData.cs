using UnityEngine;

/// <summary>
/// The branch and changeset the build was made from, shown in the HUD's info and by the console's
/// version command.
/// </summary>
public class SourceControlVersionData : ScriptableObject
{
	public string BuildBranch;

	public string BuildChangeset;
}

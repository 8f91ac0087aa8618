using System.Collections.Generic;

/// <summary>
/// The cloud save storage of a platform that keeps saves in the cloud instead of files. The PC
/// platform has none (Platform.cloudSaves stays null and saves are files); a platform that has
/// one implements it. Results are 0 on success.
/// </summary>
public abstract class CloudSaveMgr
{
	public abstract string[] ListCloudSaves();

	public abstract int WriteCloudSave(string path, Dictionary<string, byte[]> payload);

	public abstract int LoadCloudSave(string path, string key, List<byte> output);

	/// <summary>
	/// The metadata part of the save at path, or null when there is none.
	/// </summary>
	public abstract byte[] LoadCachedMetadata(string path);

	public abstract void DeleteCloudSave(string path);
}

using UnityEngine;

/// <summary>
/// Research resource type with no data beyond ResourceInfo.
/// </summary>
public class ResearchInfo : ResourceInfo
{
}

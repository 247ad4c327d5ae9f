using UnityEngine;

/// <summary>
/// Marks the GlobalObjects child that SharedManagers.copernicus finds; the Copernicus events
/// themselves are sent by MetricsManager.
/// </summary>
public class Copernicus : MonoBehaviour
{
}

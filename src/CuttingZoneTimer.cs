// Unused
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Declares no members, so attaching it adds no behaviour.
/// </summary>
public class CuttingZoneTimer : MonoBehaviour
{
}

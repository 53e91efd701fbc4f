using UnityEngine;

/// <summary>
/// An empty component that adds no behaviour to its object.
/// </summary>
public class LongbowShoot : MonoBehaviour {
}

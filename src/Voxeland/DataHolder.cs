/*
 * An empty Unity component with no fields or methods of its own.
 */
using UnityEngine;

namespace Voxeland
{
public class DataHolder:MonoBehaviour
{
}
}

/*
 * Empty MonoBehaviour with no fields or methods; it contributes only its component type.
 */
using UnityEngine;
using Platform;

public class HighPriorityPoolObject : MonoBehaviour
{	
}

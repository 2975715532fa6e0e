/*
 * Declares a Unity component that adds no fields or behaviour.
 */
using UnityEngine;

public class WedgePainter:MonoBehaviour
{	
	
}

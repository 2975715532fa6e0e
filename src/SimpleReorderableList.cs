/*
 * An empty class with no fields, methods or state of its own.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleReorderableList
{
}

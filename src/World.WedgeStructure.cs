/*
 * Describes one 45-degree slice of a ring-shaped world as a node in a doubly linked list, and
 * manages that slice's lifecycle. Preload asks the pool manager to start fetching the template.
 * Load takes an instance from the pool, trims it on low-memory devices, sorts its decorations for
 * clipping and parents it under the world object. Unload hands everything back. A wedge counts as
 * loaded once its Wedge object is set, and Preload, Load and Unload each check their fields first,
 * so repeated calls do nothing. FightParams holds the absolute rotation at which a fight sits.
 */
using System;
using Platform.Utility;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class World
{
	/// <summary>
	/// Half-open span [start, start + 45) of unrolled rotation, so a boundary value belongs to one
	/// wedge only; e.g. 45 falls in the range starting at 45, not the one starting at 0.
	/// </summary>
	private class RotationRange
	{	
		public float StartRotation;
		public float EndRotation;

		public RotationRange(float a_startRotation)
		{
			StartRotation = a_startRotation;
			EndRotation = a_startRotation + 45;
		}

		public bool Contains(float a_rotation)
		{
			return StartRotation <= a_rotation && a_rotation < EndRotation;
		}
	}

	private class WedgeParams
	{
		public RotationRange Location;

		/// <summary>
		/// Mesh rotation wrapped into 0..360, unlike Location, which keeps growing past 360.
		/// </summary>
		public float Rotation;
		public uint TemplateID;
		public string WorldName;
		public int GradientID;
		public int WedgeIndex;

		public bool MainBoss;
		public bool MiniBoss;

		public PreloadToken Loader;
		public GameObject Wedge;

		public WedgeParams Next;
		public WedgeParams Prev;

		/// <summary>
		/// Set by Load only when decorations are enabled; Clip does nothing while it is null.
		/// </summary>
		public WorldClipper.ClipState ClipState;

		public bool Boss
		{
			get { return MainBoss || MiniBoss; }
		}

		public bool Loaded
		{
			get { return Wedge != null; }
		}

		/// <summary>
		/// Null when no GameClient exists, which turns Preload, Load and the pool return in Unload
		/// into no-ops.
		/// </summary>
		private PoolManager Pool
		{
			get { return !GameClient.HasInstance ? null : GameClient.Instance.PoolManager; }
		}

		public void Preload()
		{
			if (Loader != null)
			{
				return;
			}

			if (Pool == null)
			{
				return;
			}

			if (Wedge != null)
			{
				return;
			}

			// The preload key joins the world name, "_Wedge_" and the template ID, and requests
			// just this one template.
			Loader = GameClient.Instance.PoolManager.Preload(WorldName + "_Wedge_" + TemplateID, new System.Collections.Generic.List<uint> { TemplateID }, null);
			// -1 marks that no gradient set was found, so the texture hook is attached only for a
			// real gradient.
			if (GradientID != -1)
			{
				Loader.ConfigureTexture += ConfigureTexture;
			}
		}

		public void Load(GameObject a_parent, WorldClipper a_clipper)
		{
			if (Pool == null)
			{
				return;
			}

			if (Wedge != null)
			{
				return;
			}

			// The pool can return null for this template; the wedge then stays unloaded and a
			// later Load call can retry.
			Wedge = Pool.RequestObject(TemplateID);
			if (Wedge == null)
			{
				return;
			}

			// Low-memory devices drop small decorations and switch off all decoration shadows
			// before the wedge is placed.
			if (SystemProfile.LowMemory)
			{
				RemoveSmallObjects();
				DisableShadows();
			}

			if (DisableWedgeDecorations)
			{
				WedgePainter painter = Wedge.GetComponentInChildren<WedgePainter>();
				if (painter != null)
				{
					painter.gameObject.SetActive(false);
				}
			}
			else
			{
				ClipState = a_clipper.SortDecorations(Wedge);
			}

			// SetParent with false keeps these local values, so they are applied relative to the
			// world object.
			Wedge.transform.localPosition = a_parent.transform.localPosition;
			// The mesh starts at its Rotation value, the start of its rotation range.
			Wedge.transform.localRotation = Quaternion.Euler(new Vector3(Rotation, 0, 0));
			Wedge.transform.SetParent(a_parent.transform, false);

			Clip(a_clipper);
		}

		public void Clip(WorldClipper a_clipper)
		{
			if (DisableWedgeDecorations)
			{
				return;
			}

			if (ClipState != null)
			{
				a_clipper.Clip(ClipState);
			}
		}

		public void AddHiddenObjectsDebug(bool a_isEnabled)
		{
			if (Wedge == null)
			{
				return;
			}

			Transform hidden = Wedge.transform.FindChild("wedge_decorations");
			if (hidden && hidden.childCount > 0)
			{
				HiddenObjectVisual[] vis = hidden.GetComponentsInChildren<HiddenObjectVisual>(true);
				foreach (HiddenObjectVisual item in vis)
				{
					item.enabled = a_isEnabled;
				}
			}

			// Turning the debug display off hides every hidden object, then rerolls the normal
			// single pick.
			if (!a_isEnabled)
			{
				AddHiddenObjects();
			}
		}

		public void AddHiddenObjects()
		{
			if (Wedge == null)
			{
				return;
			}

			// Hidden objects appear only on the highest level reached, and then only when the roll
			// passes HiddenObjectChance; e.g. a chance of 0.25 shows one about a quarter of the
			// time.
			if (GlobalStats.CurrentLevel != GlobalStats.HighestLevel)
			{
				return;
			}

			if (Random.Range(0f, 1f) > GlobalStats.HiddenObjectChance)
			{
				return;
			}

			Transform hidden = Wedge.transform.FindChild("wedge_decorations");
			if (hidden && hidden.childCount > 0)
			{
				HiddenObjectVisual[] vis = hidden.GetComponentsInChildren<HiddenObjectVisual>(true);
				if (vis.Length > 0)
				{
					// Exactly one visual is enabled, picked uniformly; the int overload of
					// Random.Range excludes the upper bound.
					int index = Random.Range(0, vis.Length);
					vis[index].enabled = true;
				}
			}
		}

		/// <summary>
		/// Drops clip state, returns the instance to the pool, then releases the preload and its
		/// callbacks; the node stays in the list and can be loaded again.
		/// </summary>
		public void Unload()
		{
			if (ClipState != null)
			{
				ClipState.Clear();
				ClipState = null;
			}

			if (Wedge != null)
			{
				if (Pool != null)
				{
					Pool.ReturnObject(Wedge);
				}
				Wedge = null;
			}

			if (Loader != null)
			{
				Loader.ResetCallbacks();
				Loader.Unload();
				Loader = null;
			}
		}

		/// <summary>
		/// Recurses through Next, so destroying the head tears down every node after it; recursion
		/// depth equals the wedge count.
		/// </summary>
		public void Destroy()
		{
			Location = null;

			Unload();

			if (Next != null)
			{
				Next.Destroy();
				Next = null;
			}

			Prev = null;
		}

		private void ConfigureTexture(BakedTexture a_tex)
		{
			a_tex.SetGradient(GradientID);
		}

		private void RemoveSmallObjects()
		{
			Transform decorations = Wedge.transform.FindChild("wedge_decorations");
			if (decorations != null)
			{
				// Walks backwards because DestroyImmediate removes children, which would shift the
				// indices of a forward loop.
				for (int i = decorations.childCount - 1; i >= 0; --i)
				{
					Transform child = decorations.GetChild(i);
					if (child.gameObject.GetComponent<HiddenObjectVisual>() != null)
					{
						continue;
					}
					if (child.gameObject.GetComponentsInChildren<HiddenObjectVisual>(true).Length > 0)
					{
						continue;
					}

					Renderer ren = child.GetComponent<Renderer>();
					if (ren == null)
					{
						continue;
					}
					// Children holding hidden objects, children without a renderer and children
					// whose bounds extent exceeds 5.5 are kept; the rest are destroyed.
					float size = ren.bounds.extents.magnitude;
					if (size > 5.5f)
					{
						continue;
					}
					DestroyImmediate(child.gameObject);
				}
			}
		}

		private void DisableShadows()
		{
			Transform decorations = Wedge.transform.FindChild("wedge_decorations");
			if (decorations != null)
			{
				MeshRenderer[] renderers = decorations.GetComponentsInChildren<MeshRenderer>();
				for (int i = 0; i < renderers.Length; ++i)
				{
					renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					renderers[i].receiveShadows = false;
				}
			}
		}
	}

	private class FightParams
	{
		public float AbsoluteRotation;

		public override string ToString()
		{
			return AbsoluteRotation.ToString();
		}
	}
}

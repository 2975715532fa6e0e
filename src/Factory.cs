/*
 * A Unity asset that holds named creator objects and saves each one as a JSON string in a
 * serialized string list. Before Unity saves, OnBeforeSerialize writes m_creatorList into
 * m_creatorStore. After a load, OnAfterDeserialize rebuilds the list and the name map from those
 * strings. Each string wraps the creator's runtime type name around its body, so an abstract
 * ICreator reads back as its concrete subclass. CreateFactory looks for an asset through the
 * optional static loader, then through Resources, and otherwise makes an empty instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class Factory : ScriptableObject, ISerializationCallbackReceiver
{
	public enum ValidateStatus
	{
		OK,
		Warning,
		Error
	}

	[JsonObject]
	public abstract class ICreator
	{
		public class CreateParams
		{
		}

		public class JsonConverter : Newtonsoft.Json.JsonConverter
		{
			/// <summary>
			/// This serializer has no converters, so serializing the concrete creator inside
			/// ReadJson or WriteJson does not call back into this converter.
			/// </summary>
			private Newtonsoft.Json.JsonSerializer m_serializer;

			public JsonConverter()
			{
				m_serializer = new Newtonsoft.Json.JsonSerializer();
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(ICreator).IsAssignableFrom(objectType);
			}

			/// <summary>
			/// Expects the shape WriteJson produces, {"Type": name, "Object": body}, read strictly
			/// in that property order. The first two Reads step past the object start and the
			/// "Type" name. The next two step past the type string and the "Object" name. The final
			/// Read leaves the reader on the closing brace.
			/// </summary>
			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.None)
				{
					return null;
				}
				reader.Read();
				reader.Read();
				string text = (string)m_serializer.Deserialize(reader, BasicReflectionTypes.StringType);
				Type type = Type.GetType(text);
				reader.Read();
				reader.Read();
				ICreator creator = m_serializer.Deserialize(reader, type) as ICreator;
				reader.Read();
				return creator;
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
			{
				if (value != null)
				{
					ICreator creator = (ICreator)value;
					writer.WriteStartObject();
					writer.WritePropertyName("Type");
					// ToString gives the namespace-qualified type name without the assembly, which
					// ReadJson later passes to Type.GetType.
					m_serializer.Serialize(writer, creator.GetType().ToString());
					writer.WritePropertyName("Object");
					m_serializer.Serialize(writer, creator);
					writer.WriteEndObject();
				}
			}
		}

		private Action m_onNameSet;

		private string m_name = string.Empty;

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				// Assigning an equal name changes nothing and raises no event.
				if (!(m_name == value))
				{
					m_name = value;
					if (m_onNameSet != null)
					{
						m_onNameSet.Invoke();
					}
				}
			}
		}

		public abstract uint ID { get; }

		protected event Action OnNameSet
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_onNameSet = (Action)System.Delegate.Combine(m_onNameSet, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_onNameSet = (Action)System.Delegate.Remove(m_onNameSet, value);
			}
		}

		/// <summary>
		/// Newtonsoft invokes these attributed hooks, which forward to the virtual overrides.
		/// </summary>
		[OnDeserialized]
		public void OnPostLoad(StreamingContext a_context)
		{
			OnAfterDeserialize();
		}

		public abstract object Create(CreateParams a_params);

		public virtual void OnAfterDeserialize()
		{
		}

		[OnSerializing]
		public void OnPreSave(StreamingContext a_context)
		{
			OnBeforeSerialize();
		}

		public virtual void OnBeforeSerialize()
		{
		}

		public abstract ValidateStatus Validate();
	}

	/// <summary>
	/// This is the only creator data Unity persists; the list and the map are rebuilt from it.
	/// </summary>
	[SerializeField]
	private List<string> m_creatorStore = new List<string>();

	private List<ICreator> m_creatorList = new List<ICreator>();

	private Dictionary<string, ICreator> m_creatorMap = new Dictionary<string, ICreator>();

	public ReadOnlyCollection<ICreator> AllCreators => m_creatorList.AsReadOnly();

	public static ILoadAsset AssetLoader { get; protected set; }

	public static Factory CreateFactory(AssetPath a_assetName)
	{
		// For example, "Items/Weapons" becomes "Items/Weapons.asset". The Resources fallback then
		// loads by file name without extension, "Weapons".
		AssetPath assetPath = !a_assetName.HasExtension ? new AssetPath(a_assetName.Path + ".asset") : a_assetName;
		Factory factory = null;
		if (AssetLoader != null)
		{
			factory = AssetLoader.LoadAsset<Factory>(assetPath);
		}
		if (factory == null)
		{
			factory = Resources.Load(assetPath.FileNameWithoutExtension) as Factory;
		}
		if (factory == null)
		{
			factory = ScriptableObject.CreateInstance<Factory>();
		}
		return factory;
	}

	public static void SetAssetLoader(ILoadAsset a_loadAsset)
	{
		AssetLoader = a_loadAsset;
	}

	public void OnAfterDeserialize()
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.Converters.Add(new ICreator.JsonConverter());
		// Clearing first keeps a repeated deserialize from duplicating entries.
		m_creatorList.Clear();
		m_creatorMap.Clear();
		for (int i = 0; i < m_creatorStore.Count; i++)
		{
			string text = m_creatorStore[i];
			if (!string.IsNullOrEmpty(text))
			{
				ICreator creator = Newtonsoft.Json.JsonConvert.DeserializeObject<ICreator>(text, settings);
				if (creator != null)
				{
					m_creatorList.Add(creator);
					// Dictionary.Add throws on a duplicate name, which ends the rebuild before the
					// remaining strings are read.
					m_creatorMap.Add(creator.Name, creator);
				}
			}
		}
	}

	public void OnBeforeSerialize()
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.Converters.Add(new ICreator.JsonConverter());
		// The store is rewritten in full on each save, so its order matches the list.
		m_creatorStore.Clear();
		for (int i = 0; i < m_creatorList.Count; i++)
		{
			ICreator creator = m_creatorList[i];
			string item = Newtonsoft.Json.JsonConvert.SerializeObject(creator, Formatting.None, settings);
			m_creatorStore.Add(item);
		}
	}

	public T GetCreator<T>(string a_creatorName) where T : ICreator
	{
		ICreator value;
		// Returns null when the name is absent or the stored creator is not a T.
		if (m_creatorMap.TryGetValue(a_creatorName, out value) && value is T)
		{
			return (T)(object)value;
		}
		return null;
	}

	public override string ToString()
	{
		string text = string.Empty;
		for (int i = 0; i < m_creatorList.Count; i++)
		{
			// Joins each creator's text with no separator, giving an empty string when there are
			// no creators.
			text += m_creatorList[i].ToString();
		}
		return text;
	}
}

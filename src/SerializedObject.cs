using System;
using UnityEngine;

[Serializable]
public class SerializedObject<T> : ISerializedObject where T : class
{
	[NonSerialized]
	[PropertyFlags( PropertyFlags.PF_SAVE )] 
	T m_pObject;

 [NonSerialized]
 GameObject m_pObjectOwner;
	
	[SerializeField][HideInInspector] protected string m_sObjectData;

 //! Returns the type that this class serializes.
 public Type GetObjectType()
 {
  return typeof( T );
 }

 //! Returns the object that is the owner of the object to be serialized, 
 //! that may need to be provided to the serializer for proper resolving of references.
 public GameObject GetObjectOwner()
 {
  return m_pObjectOwner;
 }

 //! Sets the game object owner, used for proper serializing of references.
 public void SetObjectOwner( GameObject a_pObject )
 {
  m_pObjectOwner = a_pObject;
 }

	//! Sets the object to the one provided and serializes it.
	public void SetObject( object a_pObject )
	{
   // Null passes the check and empties the stored data when called outside play mode.
   if( a_pObject is T || a_pObject == null  )
   {
    m_pObject = a_pObject as T;
    SaveObject();
   }
   else
    throw new Exception( "SetObject() called with the incorrect type of object." );
	}

	//! Convert the serialized data back into its object form and return it.
	public object GetObject()
	{
		LoadObject();
		return m_pObject;
	}

	//! Save the object into serialized data for saving.
	public void SaveObject()
	{
 	 // Data is only rewritten outside play mode, so changes made while the game runs are not
 	 // stored back.
 	 if( !Application.isPlaying )
		{
   if (m_pObject != null)
   {
    SerializerXML pSerializer = new SerializerXML();
    pSerializer.SetGameObject( m_pObjectOwner );
    pSerializer.Save( m_pObject );
    pSerializer.GetXML( ref m_sObjectData );
   }
   else
    m_sObjectData = String.Empty;
  }
	}

	//! Restores the object from its seiralized data.
	public void LoadObject()
	{
		// A cached object is never reloaded; because of this, the stored data is read at most once
		// until m_pObject is cleared.
		if( m_pObject == null && !String.IsNullOrEmpty( m_sObjectData ) )
		{
   SerializerXML pSerializer = new SerializerXML();
   // The owner must be set before Load so references can be resolved against it.
   pSerializer.ParseXML( m_sObjectData );
   pSerializer.SetGameObject( m_pObjectOwner );
   m_pObject = pSerializer.Load() as T;
		}
	}

	//! Returns the string form of the object.
	public override string ToString()
	{
   return m_pObject == null ? String.Empty : m_pObject.ToString();
	}

	//! Convert from the serialize object to the real object.
	public static implicit operator T( SerializedObject<T> a_pObject )
	{
  // Returns null for a null wrapper instead of throwing.
  return a_pObject == null ? null : a_pObject.GetObject() as T;
	}

	//! Convert from the real object to the serialized object.
	public static implicit operator SerializedObject<T>( T a_pObject )
	{
		// Converting builds a new wrapper, which serializes the object immediately when called
		// outside play mode.
		return new SerializedObject<T>( a_pObject );
	}

 public SerializedObject() { }
 public SerializedObject( T a_pObject ) { SetObject( a_pObject ); }
}

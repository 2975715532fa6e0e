/*
 * Stores an asset name for saving and loads the asset from a text asset on demand, choosing the
 * format by the name's suffix. GetAsset calls Load only when nothing is cached, while OnPostLoad
 * loads as soon as a name is set. SetAsset and Reset replace or clear the cached object directly.
 */
using Newtonsoft.Json;
using Platform.Logging;
using System;
using UnityEngine;

public abstract class SerializedAsset<T> : ISerializedAsset where T : class
{
 [PropertyFlags( PropertyFlags.PF_SAVE )]
 public string m_sAssetName = string.Empty;

 [NonSerialized]
 public T m_pAsset;

 protected SerializedAsset()
 {
 }

 public virtual Type GetBaseType()
 {
  return typeof( T );
 }

 public string GetAssetName()
 {
  return m_sAssetName;
 }

 public void SetAssetName( string a_sAssetName )
 {
  m_sAssetName = a_sAssetName;
 }

 public object GetAsset()
 {
  if( m_pAsset == null )
  {
   if( !Load() )
    return null;
  }
  return m_pAsset;
 }

 public U GetAsset< U >() where U : class
 {
  return GetAsset() as U;
 }

 public void SetAsset( object a_pAsset )
 {
  // Null is accepted and clears the cached asset, while a non-null object that is not a T throws.
  if( a_pAsset != null && ( a_pAsset as T ) == null )
   throw new Exception( "Trying call SetAsset() with the wrong asset type!" );

  m_pAsset = a_pAsset as T;
 }

 public void Reset()
 {
  m_pAsset       = null;
  // After Reset, Load returns false and OnPostLoad does nothing until a new name is set.
  m_sAssetName   = null;
 }

	public bool Load()
	{
	  if( string.IsNullOrEmpty( m_sAssetName ) )
    return false;

  byte[] pData = null;

  TextAsset pAsset = AssetFactory.Instance().LoadAsset< TextAsset >( m_sAssetName );
  if(pAsset != null)
	 {
		pData = pAsset.bytes;
	 }

  if( pData == null )
  {
   Logger.LogWarning( "SerializedAsset", "Failed to load asset " + m_sAssetName );
   return false;
  }

  try
  {
   // The suffix check ignores case, and a name ending in neither suffix loads nothing.
   if( m_sAssetName.EndsWith( ".xml", StringComparison.OrdinalIgnoreCase ) )
   {
    Serializer pSerializer = new SerializerXML();
    pSerializer.SetData( pData );

    m_pAsset = pSerializer.Load() as T;
   }
   else if( m_sAssetName.EndsWith( ".json", StringComparison.OrdinalIgnoreCase ) )
   {
    Serializer pSerializer = new SerializerJSON();
    pSerializer.SetData( pData );

    m_pAsset = pSerializer.Load() as T;

    if( m_pAsset == null )
    {
     // Use Newtonsoft's JSON serializer as a fallback, ignoring missing members.
     JsonSerializerSettings pSettings = new JsonSerializerSettings();
     pSettings.MissingMemberHandling = MissingMemberHandling.Ignore;

     // This fallback reads the text asset's text rather than the raw bytes.
     m_pAsset = JsonConvert.DeserializeObject< T >( pAsset.text , pSettings );
    }
   }
  }
  catch( Exception e )
  {
   // The exception is logged and not rethrown, so the result depends on whatever m_pAsset holds.
   Logger.LogWarning( "SerializedAsset", string.Format( "Exception {0} while loading asset {1}.", e.ToString(), m_sAssetName ) );
  }

  return m_pAsset != null;
 }

 public void OnPostLoad()
 {
  if( !string.IsNullOrEmpty( m_sAssetName ) )
  {
   if( !Load() )
    Logger.LogError( "SerializedAsset", "Failed to load asset " + m_sAssetName );
  }
 }
}

/*
 * Reads key/value settings from ClientConfig.xml in the streaming assets folder, decoding the
 * bytes first when SecureFile marks them encrypted, and serves typed reads through Get. Loading
 * runs as a coroutine, so IsInitialized turns true only after a successful read and parse, and Get
 * throws until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using UnityEngine;
using Platform.Logging;
using Platform.Security;
using Logger = Platform.Logging.Logger;

public class ClientConfig {
    
    protected bool m_initialized;
    
	protected Dictionary<string, string> m_config = new Dictionary<string, string>();

	public ClientConfig() { }

	public static ClientConfig Instance() {
		return Singleton< ClientConfig >.Instance();
	}

	public void OnCreateInstance( ) {
		Load();
	}

    public bool IsInitialized 
    {
        get { return m_initialized; }
    }

	public virtual void Load() {
		Runnable.Run( LoadCR(), "ClientConfigLoad" );
	}

	public IEnumerator LoadCR() {
        Reset();
		Stream pStream = null;
		
		String sConfigPath = Application.streamingAssetsPath + "/ClientConfig.xml";
		// A path with a URL scheme cannot be read with File APIs, so it goes through WWW and the
		// coroutine yields each frame until the request is done.
		if (sConfigPath.Contains("://")) {
			// Use WWW class offline
			WWW pWebRequest = new WWW(sConfigPath);

			while(!pWebRequest.isDone) {
				yield return null;
			}
            try {
                byte[] pData = pWebRequest.bytes;

                if (SecureFile.IsEncrypted(pData)) {
                    pData = SecureFile.Decode(pData);
                }

                pStream = new MemoryStream (pData);
            } catch (Exception e) {
				Logger.LogError( "ClientConfig", "Failed to load " + sConfigPath + ": Error - " + e.Message );
				// Leaving here on a read failure keeps m_initialized false, so every later Get
				// throws.
				yield break;
			}
		} else {
			// Direct read from disk
			try {

                byte[] pData = File.ReadAllBytes (sConfigPath);

                if (SecureFile.IsEncrypted(pData)) {
                    pData = SecureFile.Decode(pData);
                }

				pStream = new MemoryStream (pData);
			} catch (Exception e) {
				Logger.LogError( "ClientConfig", "Failed to load " + sConfigPath + ": Error - " + e.Message );
				yield break;
			}
		}

		if (pStream != null) {
			try {
				Load (pStream);
			} catch ( XmlException e ) {
				Logger.LogError( "ClientConfig", "Failed to parse xml: " + e );
				// A parse error is logged and rethrown, ending the coroutine before the stream is
				// closed or m_initialized is set.
				throw;
			}
			pStream.Close();
		}

        m_initialized = true;
	}

    protected void Load(Stream a_stream) 
    {
		XmlDocument pDoc = new XmlDocument();
		// With no resolver, no external DTDs or entities are fetched during parsing.
		pDoc.XmlResolver = null;
		pDoc.Load(a_stream);
		
		XmlElement pConfigurationNode = pDoc["Configuration"];
		if( pConfigurationNode != null ) {
			foreach( XmlNode pNode in pConfigurationNode.ChildNodes ) {
                XmlElement pNodeElement = pNode as XmlElement;
                if( pNodeElement != null ) {
                    string sCategory = pNodeElement.Name;
                    string sValue = pNodeElement.InnerText;

                    // Each direct child element of Configuration becomes one entry named after the
                    // element, with its inner text as the value, and a repeated element overwrites
                    // the earlier one; a Revision element holding 12 gives key "Revision" and
                    // value "12".
                    m_config[ sCategory ] = sValue;
                }
			}
		}
	}
	
	// Casts and returns the specified value, or returns the optional default value if key not found.
	public T Get<T>(string a_key, [Optional] T a_default) where T : IConvertible {
		if( !m_initialized ) {
			throw new Exception( "ClientConfig is not initialized yet!" );
		}

		string sValue = string.Empty;
		if( m_initialized && m_config.TryGetValue( a_key, out sValue ) ) {
			// Convert.ChangeType turns "12" into 12 for Get<int>, while a non-numeric value throws
			// FormatException; an omitted default is default(T).
			return (T)Convert.ChangeType( sValue, typeof( T ) );
		}

		return a_default;
	}
	
	public virtual void Set<T>(string a_key, T a_value) where T : IConvertible  {
	}
	
    public virtual string GetVersionInformation(bool a_checkEnabled = true)
    {
        // Info string returned back with Env flavor and platform, intended for dev / QA testing and validation
        // we never want to display it to players (in either review or live)

        if (a_checkEnabled) 
		{
            // check revision displayed flag first
            string versionDisplayInfo = Get<string>("VersionDisplayed", "on").ToLower();
            // The flag is lower-cased first, so "ON", "1" and "True" all allow the string, and a
            // missing key counts as "on".
            if (versionDisplayInfo != "on" && versionDisplayInfo != "1" && versionDisplayInfo != "true")
            {
                return string.Empty;
            }
        }

        string appVersion = Get<string>("AppVersion", null);
        string appRevision = Get<string>("Revision", null);
        return string.Format("{0} {1}", appVersion, appRevision);
    }

    public void Reset()
    {
        m_config.Clear();
        m_initialized = false;
    }

    public virtual void Save( ) {
     
    }
}

/*
 * Reads and writes object graphs as an XML document whose root is an Objects element; each object
 * becomes a Class element with a Name attribute and one child element per saved field. Fields come
 * from the type's PropertyList, and only those whose flags equal PF_SAVE exactly are saved or
 * loaded. Arrays and lists are written as repeated sibling elements with the field's name, and
 * loading counts consecutive same-named siblings to rebuild them. Unity objects are stored as
 * TID_PREFIX plus an ID and loaded through AssetFactory; Transforms are stored by name and
 * resolved among the children of m_pGameObject. LoadProperty moves a shared node cursor past the
 * siblings it consumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;

using Platform.Security;

using UnityEngine;


// -----------------------------------------------------------------------------
// SerializerXML
// -----------------------------------------------------------------------------
public class SerializerXML : Serializer
{
    /////////////////////////////////////////////////////////////////////////////

    #region Public Fields and Accessors

    private XmlDocument m_XML = null;
    #endregion

    /////////////////////////////////////////////////////////////////////////////

    #region Public API

    public SerializerXML() : base() { }
    /// <summary>
    /// Returns the UTF-8 bytes of the indented XML; the result is empty when no document has been
    /// parsed or saved.
    /// </summary>
    public override byte[] GetData()
    {
        string xmlStr = string.Empty;
        GetXML(ref xmlStr);
        return Encoding.UTF8.GetBytes(xmlStr);
    }

    public override void SetData( byte[] data )
    {
        // Encrypted data is decoded first, so both encrypted and plain data can be passed in.
        if( SecureFile.IsEncrypted( data ) )
        {
            data = SecureFile.Decode( data );
        }
        ParseXML( data );
    }

    /// <summary>
    /// Needs ParseXML, LoadXML or SetData to have run first; returns null when the document has no
    /// Objects root.
    /// </summary>
    public override object Load()
    {
        XmlNode element = m_XML[ "Objects" ];
        if( element == null )
        {
            return null;
        }
        return LoadObject( element );
    }

    /// <summary>
    /// Replaces any previous document content with the graph rooted at obj.
    /// </summary>
    public override void Save( object obj )
    {
        if( obj == null )
        {
            throw new Exception( "null object" );
        }

        if( m_XML == null )
        {
            m_XML = new XmlDocument();
        }
        else
        {
             m_XML.RemoveAll();
        }

        XmlNode rootNode = m_XML.CreateNode("element", "Objects", string.Empty);
        m_XML.AppendChild(rootNode);
        SaveObject(rootNode, obj);
    }

    public void LoadXML( string aFileName )
    {
        if( m_XML == null )
        {
            m_XML = new XmlDocument();
        }
        // With no resolver, external references in the document are not fetched.
        m_XML.XmlResolver = null;
        m_XML.Load( aFileName );
    }

    public void SaveXML( string aFileName )
    {
        m_XML.Save( aFileName );
    }

    public void ParseXML( string xml )
    {
        if( m_XML == null )
        {
            m_XML = new XmlDocument();
        }
        m_XML.XmlResolver = null;
        m_XML.LoadXml(xml);
    }

    public void ParseXML( byte[] xmlData )
    {
        ParseXML(Encoding.UTF8.GetString(xmlData));
    }

    public void GetXML( ref string xml )
    {
        if(m_XML != null)
        {
            // Round-tripping through XElement returns indented text; xml is left as passed when
            // there is no document.
            xml = System.Xml.Linq.XElement.Parse(m_XML.InnerXml).ToString();
        }
    }

    #endregion

    /////////////////////////////////////////////////////////////////////////////

    #region Private Implementation

    private object LoadObject( XmlNode element )
    {
        if( element == null )
        {
            throw new Exception( "Element node is null." );
        }

        // An element saved for a null class value has no Class child, so null is loaded back.
        XmlNode classNode = element[ "Class" ];
        // The argument 'element' may be a child node of a 'Storage' node that has no class node by design,
        // e.g. an array of optional data whose child elements are not there (and aren't supposed to be).
        if(classNode == null)
        {   
            return null;
        }

        string typeName = classNode.Attributes["Name"].Value;
        System.Type type = GetTypeFromName(typeName);
        if( type == null )
        {
            return null;
        }

        // MakeObject receives m_pGameObject.
        object obj = MakeObject( type, m_pGameObject );
        if( obj == null )
        {
            return null;
        }

        // OnPreLoad and OnPostLoad are invoked by name on the object around the filling of its
        // fields.
        InvokeObjectFunction( obj, "OnPreLoad" );

        PropertyList props = PropertyList.GetOrCreate( type );

        // When a field matches, LoadProperty advances propertyNode past every sibling it used;
        // otherwise the loop steps to the next sibling itself, so each pass moves forward.
        XmlNode propertyNode = classNode.FirstChild;
        while( propertyNode != null )
        {
            bool found = false;
            Property prop = GetPropertyByName(props, propertyNode.Name);
            // Only flags exactly equal to PF_SAVE count; a field with combined flags is skipped.
            if (prop != null && prop.m_eFlags == PropertyFlags.PF_SAVE)
            {
                FieldInfo field = prop.m_pField;
                field.SetValue( obj, LoadProperty(ref propertyNode, field.FieldType) );
                found = true;
            }
            if( !found )
            {
                propertyNode = propertyNode.NextSibling;
            }
        }

        InvokeObjectFunction( obj, "OnPostLoad" );

        return obj;
    }

    private object LoadProperty(ref XmlNode propertyNode, Type valueType)
    {
        object value = null;
        if( valueType.IsArray )
        {
            // E.g. siblings <Items/><Items/><Other/> give a count of 2.
            int count = CountXmlNodes(propertyNode);
            value = Array.CreateInstance(valueType.GetElementType(), count);
            Array array = (Array) value;
            for( int i = 0; i < count; ++i )
            {
                array.SetValue( 
                    LoadProperty( ref propertyNode, valueType.GetElementType() ), i );
            }
        }
        else if( typeof(IList).IsAssignableFrom(valueType) )
        {
            value = Activator.CreateInstance( valueType );
            IList list = (IList)value;
            int count = CountXmlNodes(propertyNode);
            Type containedType = GetContainedType( valueType );
            for( int i = 0; i < count; ++i )
            {
                object element = LoadProperty(ref propertyNode, containedType);
                // Null elements are dropped rather than added to the list.
                if( element != null )
                {
                    list.Add( element );
                }
            }
        }
        else if( valueType == typeof(Transform) )
        {
            // Unity's bool test on m_pGameObject is false for a destroyed object; the search
            // includes inactive children and takes the first child with a matching name.
            if( m_pGameObject )
            {
                string objectInstance = propertyNode.InnerText;
                Transform[] children = m_pGameObject.GetComponentsInChildren<Transform>( true );
                foreach( Transform child in children )
                {
                    if( child.name == objectInstance )
                    {
                        value = child;
                        break;
                    }
                }
            }
            propertyNode = propertyNode.NextSibling;
        }
        else if( typeof(UnityEngine.Object).IsAssignableFrom(valueType) )
        {
            string objectValue = propertyNode.InnerText;
            // The prefix is optional; an unparsable or zero ID leaves the value null.
            if( objectValue.StartsWith( TID_PREFIX ) )
            {
                objectValue = objectValue.Remove( 0, TID_PREFIX.Length );
            }
            int tid = 0;
            if(int.TryParse( objectValue, out tid ) && tid != 0 )
            {
                value = AssetFactory.Instance().LoadAsset<UnityEngine.Object>( tid );
            }
            propertyNode = propertyNode.NextSibling;
        }
        else if( CanCastToString(valueType) )
        {
            value = CastPropertyToType( valueType, propertyNode.InnerText );
            propertyNode = propertyNode.NextSibling;
        }
        else if( valueType.IsClass )
        {
            // A nested class value is read from the Class child of this element.
            value = LoadObject( propertyNode );
            propertyNode = propertyNode.NextSibling;
        }
        else
        {
            throw new Exception("SerializerXML -- LoadProperty() - Unsupported type:" + valueType.Name);
        }
        return value;
    }

    private void SaveObject( XmlNode parent, object obj )
    {
        // Writing nothing leaves the caller's element empty, which LoadObject reads back as null.
        if( obj == null )
        {
            return;
        }

        InvokeObjectFunction( obj, "OnPreSave" );

        Type type = obj.GetType();
        XmlNode element = m_XML.CreateNode("element", "Class", string.Empty);
        XmlAttribute nameAttribute = m_XML.CreateAttribute("Name");
        // The Name attribute holds GetSerializedName's form of the type, which LoadObject turns
        // back into a type with GetTypeFromName.
        nameAttribute.Value = GetSerializedName(type);
        element.Attributes.Append(nameAttribute);

        PropertyList props = PropertyList.GetOrCreate( type );
        if( null != props )
        {
            foreach( Property prop in props.m_Properties )
            {
                if( prop.m_eFlags == PropertyFlags.PF_SAVE )
                {
                    FieldInfo field = prop.m_pField;
                    SaveProperty(element, field.Name, field.FieldType, field.GetValue( obj ) );
                }
            }
        }

        // The Class element is attached only after all its fields are written.
        parent.AppendChild( element );

        InvokeObjectFunction( obj, "OnPostSave" );
    }

    private void SaveProperty( XmlNode parent, string propertyName, Type valueType, object data )
    {
        // Each non-null element is written as a same-named sibling using its runtime type; null
        // elements are dropped, so later elements move to lower indices on load, and a null or
        // empty array writes nothing.
        if( valueType.IsArray )
        {
            if(data != null)
            {
                Array array = (Array)data;
                foreach( var node in array )
                {
                    if( node != null )
                    {
                        SaveProperty( parent, propertyName, node.GetType(), node );
                    }
                }
            }
        }
        else if(data is IList)
        {
            IList list = (IList)data;
            foreach( var node in list )
            {
                if( node != null )
                {
                    SaveProperty( parent, propertyName, node.GetType(), node );
                }
            }
        }
        else if( valueType == typeof(Transform) )
        {
            if(data != null)
            {
                Transform transform = (Transform)data;
                // A Transform is saved as its name, matched against child names on load.
                SaveProperty( parent, propertyName, transform.name.GetType(), transform.name );
            }
        }
        else if( typeof(UnityEngine.Object).IsAssignableFrom( valueType ) )
        {
            // An object with ID 0 writes no element.
            int tid = Serializer.GetUnityObjectID( data as UnityEngine.Object );
            if( tid != 0 )
            {
                XmlNode element = m_XML.CreateNode("element", propertyName, string.Empty);
                element.InnerText = TID_PREFIX + tid;
                parent.AppendChild( element );
            }
        }
        else if( CanCastToString(valueType) )
        {
            XmlNode element = m_XML.CreateNode("element", propertyName, string.Empty);
            element.InnerText = CastPropertyToString(data);
            parent.AppendChild( element );
        }
        else if( valueType.IsClass )
        {
            // A nested class gets a field element wrapping its Class element; a null value leaves
            // the wrapper empty.
            XmlNode element = m_XML.CreateNode("element", propertyName, string.Empty);
            SaveObject( element, data );
            parent.AppendChild( element );
        }
        else
        {
            throw new Exception("SerializerXML -- SaveProperty() - Unsupported type:" + valueType.Name);
        }
    }

    /// <summary>
    /// Counts this node plus following siblings with the same name, stopping at the first
    /// differently named one.
    /// </summary>
    private static int CountXmlNodes( XmlNode node )
    {
        int count = 1;
        XmlNode next = node.NextSibling;
        while( next != null )
        {
            if( next.Name != node.Name )
            {
                break;
            }
            ++count;
            next = next.NextSibling;
        }
        return count;
    }

    #endregion Private Implementation
};

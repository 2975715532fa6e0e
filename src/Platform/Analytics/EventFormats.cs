/*
 * Loads analytics event schemas from XML resources and checks event arguments against them.
 * GetAllFormatFiles finds, by reflection, the static fields, methods and properties of
 * EventFormats marked with FormatFileDesignatorAttribute and caches their string values as the
 * list of format files. LoadAllFormats passes each file to LoadFormats, which maps every
 * event_type found under the Configurations root to an ordered list of FieldDef name and type
 * pairs. VerifyEvent then requires an event's arguments to match that list in count and converts
 * each argument in place to its field's type.
 */
namespace Platform.Analytics 
{
    using UnityEngine;
    using Logger = Platform.Logging.Logger;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Reflection;
    using System.Linq;

    using System.Text.RegularExpressions;

    public class EventFormats
    {
           

        	        [FormatFileDesignatorAttribute]
		const string ACCOUNTING_ANALYTICS_FORMATS_FILE = "AccountingAnalyticsFormats.xml";

		[FormatFileDesignatorAttribute]
		const string FACEBOOK_ANALYTICS_FORMATS_FILE = "FacebookAnalyticsFormats.xml";

		[FormatFileDesignatorAttribute]
		const string ANALYTICS_FORMATS_FILE = "AnalyticsFormats.xml";

		[FormatFileDesignatorAttribute]
		const string APPSFLYER_ANALYTICS_FORMATS_FILE = "AppsFlyerAnalyticsFormats.xml";

		[FormatFileDesignatorAttribute]
		const string PERSISTCLIENT_ANALYTICS_FORMATS_FILE = "PersistClientAnalyticsFormats.xml";

		[FormatFileDesignatorAttribute]
		const string STOREKIT_ANALYTICS_FORMATS_FILE = "StoreKitAnalyticsFormats.xml";

		[FormatFileDesignatorAttribute]
		const string EVER_ANALYTICS_FORMATS_FILE = "GameAnalyticsFormats.xml";

        /// <summary>
        /// Only members of EventFormats carrying this marker are collected by GetAllFormatFiles;
        /// const fields qualify because they are static.
        /// </summary>
        [AttributeUsage( AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property )]
        protected class FormatFileDesignatorAttribute : Attribute
        {
        }

        public class FieldDef
        {
            public FieldDef( string a_name, System.Type a_type )
            {
                m_name = a_name;
                m_type = a_type;
            }

            public string m_name { get; private set; }
            public Type m_type { get; private set; }
        }

        /// <summary>
        /// Filled on the first GetAllFormatFiles call and shared by all instances afterwards.
        /// </summary>
        private static string[] sm_allFormatFiles = null;

        /// <summary>
        /// Files already parsed; a file that failed to load or had no Configurations root is
        /// absent, so a later call tries it again.
        /// </summary>
        private HashSet<string> m_loaded = new HashSet<string>();
        /// <summary>
        /// Maps an event type name to its List&lt;FieldDef&gt;, or to null when the event node had
        /// no children.
        /// </summary>
        private Hashtable m_eventTypes = new Hashtable();

        public static string[] GetAllFormatFiles()
        {
            if ( sm_allFormatFiles == null )
            {
                List<string> l_formatFiles = new List<string>();

                var l_typeInfo = typeof( EventFormats );
                // Instance members are excluded, so the Invoke and GetValue calls below can pass
                // null as the target; a designated method must take no parameters.
                BindingFlags l_bindingFlags = BindingFlags.FlattenHierarchy | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public;

                var l_fileInfo = l_typeInfo.GetMembers( l_bindingFlags );
                foreach ( var iMemberInfo in l_fileInfo )
                {
                    var designatorAttrib = Attribute.GetCustomAttribute( iMemberInfo, typeof( FormatFileDesignatorAttribute ) ) as FormatFileDesignatorAttribute;
                    if ( designatorAttrib == null )
                    {
                        continue;
                    }

                    switch ( iMemberInfo.MemberType )
                    {
                        case MemberTypes.Field:
                            {
                                FieldInfo fieldInfo = iMemberInfo as FieldInfo;
                                l_formatFiles.Add( fieldInfo.GetValue( null ) as string );
                                break;
                            }

                        case MemberTypes.Method:
                            {
                                MethodInfo methodInfo = iMemberInfo as MethodInfo;
                                l_formatFiles.Add( methodInfo.Invoke( null, null ) as string );
                                break;
                            }

                        case MemberTypes.Property:
                            {
                                PropertyInfo propInfo = iMemberInfo as PropertyInfo;
                                l_formatFiles.Add( propInfo.GetValue( null, null ) as string );
                                break;
                            }

                        default:
                            break;
                    }
                }

                // Distinct drops repeated file names so the same file is not listed twice.
                sm_allFormatFiles = l_formatFiles.Distinct().ToArray();
            }

            return sm_allFormatFiles;
        }

        public int Count
        {
            get
            {
                return m_eventTypes.Count;
            }
        }

        /// <summary>
        /// Returns null both for unknown events and for events declared with no child nodes.
        /// </summary>
        public List<FieldDef> this[ string a_eventType ]
        {
            get
            {
                if ( EventExists( a_eventType ) == true )
                {
                    return m_eventTypes[ a_eventType ] as List<FieldDef>;
                }

                return null;
            }
        }

        private Type GetType( string a_typename )
        {
            // Names are uppercased first, so "varchar(64)" becomes "VARCHAR(64)", misses the exact
            // cases and is matched by the regex below as a string type.
            a_typename = a_typename.ToUpper();
            switch ( a_typename )
            {
                case "VARCHAR":
                    return BasicReflectionTypes.StringType;
                case "UNSIGNED":
                    return BasicReflectionTypes.UIntType;
                case "INTEGER":
                    return BasicReflectionTypes.IntType;
                case "BIGINT":
                    return BasicReflectionTypes.ULongType;
                case "DATE":
                    return typeof( DateTime );
                case "DATETIME":
                    return typeof( DateTime );
                case "FLOAT":
                    return BasicReflectionTypes.FloatType;
                default:
                    {
                        Regex l_regex = new Regex( @"VARCHAR\([0-9]+\)", RegexOptions.IgnoreCase );
                        if ( l_regex.Match( a_typename ).Success == true )
                        {
                            return BasicReflectionTypes.StringType;
                        }
                        else
                        {
                            // This exception leaves LoadFormats before the file is recorded in
                            // m_loaded, while events registered earlier from the same file stay in
                            // m_eventTypes.
                            throw new Exception( "Unknown data_type: " + a_typename );
                        }
                    }
            }
        }

        private void LoadFormats( string a_formatFile )
        {
            if ( m_loaded.Contains( a_formatFile ) == true )
            {
                return;
            }

            AssetPath l_path = new AssetPath( a_formatFile );
            // Unity's Resources.Load takes the path without its extension.
            TextAsset l_textAsset = Resources.Load( l_path.PathWithoutExtension ) as TextAsset;
            if ( l_textAsset == null )
            {
                Logger.LogError( "Analytics", "Failed to load: " + a_formatFile );
                return;
            }

            XmlDocument l_xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the XML are not fetched.
            l_xmlDocument.XmlResolver = null;
            l_xmlDocument.LoadXml( Encoding.UTF8.GetString( l_textAsset.bytes ) );

            // Returns the Configurations element at the document's top level, or null when the
            // root has another name.
            var l_configurations = l_xmlDocument[ "Configurations" ];
            if ( l_configurations == null )
            {
                Logger.LogError( "Analytics", "Invalid XML format: " + a_formatFile );
                return;
            }

            foreach ( XmlNode eventNode in l_configurations.ChildNodes )
            {
                // Comment and text nodes have null Attributes, so they are skipped along with
                // elements lacking event_type.
                XmlAttribute l_typeAttribute = eventNode.Attributes != null ? eventNode.Attributes[ "event_type" ] : null;
                if ( l_typeAttribute == null )
                {
                    continue;
                }

                // The first registration wins, so file order in LoadAllFormats decides which
                // definition of a duplicated event is kept.
                if ( EventExists( l_typeAttribute.Value ) == true )
                {
                    Logger.LogError( "Analytics", "Duplicate event found: " + l_typeAttribute.Value );
                    continue;
                }

                Logger.LogStatus( "Analytics", string.Format( "Registering event {0}", l_typeAttribute.Value ) );

                // An event whose children all lack name or data_type still gets an empty list,
                // which VerifyEvent treats like no fields.
                m_eventTypes[ l_typeAttribute.Value ] = eventNode.ChildNodes.Count > 0 ? new List<FieldDef>() : null;

                foreach ( XmlNode childNode in eventNode.ChildNodes )
                {
                    if ( childNode.Attributes == null )
                    {
                        continue;
                    }

                    XmlAttribute l_nameAttribute = childNode.Attributes[ "name" ];
                    XmlAttribute l_dataTypeAttribute = childNode.Attributes[ "data_type" ];

                    if ( l_nameAttribute == null || l_dataTypeAttribute == null )
                    {
                        continue;
                    }

                    var l_fieldDefList = m_eventTypes[ l_typeAttribute.Value ] as List<FieldDef>;
                    // Fields are appended in document order, which VerifyEvent relies on to match
                    // arguments by position.
                    var l_fieldDef = new FieldDef( l_nameAttribute.Value, GetType( l_dataTypeAttribute.Value ) );

                    l_fieldDefList.Add( l_fieldDef );
                }
            }

            m_loaded.Add( a_formatFile );
        }

        public void LoadAllFormats( string[] a_formatFiles )
        {
            foreach ( var iFormatFile in a_formatFiles )
            {
                LoadFormats( iFormatFile );
            }
        }

        public bool EventExists( string a_type )
        {
            // Guarding here also keeps a null key away from Hashtable.ContainsKey, which throws
            // ArgumentNullException for it.
            if ( string.IsNullOrEmpty( a_type ) == true )
            {
                return false;
            }

            return m_eventTypes.ContainsKey( a_type );
        }

        public bool VerifyEvent( string a_type, params object[] a_params )
        {
            if ( EventExists( a_type ) == false )
            {
                return false;
            }

            var l_fieldDefList = m_eventTypes[ a_type ] as List<FieldDef>;

            // A null argument array counts as zero arguments, so an event with no fields verifies
            // only with none.
            int l_paramCount = a_params != null ? a_params.Length : 0;
            int l_fieldCount = l_fieldDefList != null ? l_fieldDefList.Count : 0;
            if ( l_paramCount != l_fieldCount )
            {
                return false;
            }

            for ( int i = 0; i < l_paramCount; i++ )
            {
                try
                {
                    // The converted value replaces the caller's array element; earlier elements
                    // stay converted if a later one fails.
                    a_params[ i ] = Convert.ChangeType( a_params[ i ], l_fieldDefList[ i ].m_type );
                }
                catch( System.InvalidCastException )
                {
                    // A null argument for a value type such as DateTime lands here.
                    return false;
                }
                catch( System.FormatException )
                {
                    // For example, a DATE field given the argument "not a date" fails parsing
                    // here.
                    return false;
                }
                catch( System.OverflowException )
                {
                    return false;
                }
            }

            return true;
        }

    }
}

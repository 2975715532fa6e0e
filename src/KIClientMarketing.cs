using System.Collections.Generic;
using System.Reflection;
using Platform.Utility;


// this class is responsible for maintaining all marketing objects defined in KI
//  - it will manage the life cycle of the marketing objects,
//  - it will also provide access functions so they can be used
//      from anywhere in the code
//
// A marketing object must inherit from the IMarketingObject interface
// the Name of the type is used to identify it and must be unique among all marketing objects
//
// Example of how to access a specific marketing scheme:
//  KIClientMarketing.Instance().Set<bool>( "FirstInstance", "EnablePushNotifications", true );
//  KIClientMarketing.Instance().Get<bool>( "FirstInstance", "EnablePushNotifications" );

public class KIClientMarketing : MonoSingleton<KIClientMarketing>
{
    /// <summary>
    /// Keyed by the short type name. This key is the a_type string that callers pass to Get, Set
    /// and Invoke.
    /// </summary>
    private Dictionary<string, IMarketingObject> m_objects = new Dictionary<string, IMarketingObject>();

    protected override bool DestroyGameObjectOnQuit
    {
        get
        {
            return true;
        }
    }

    void OnCreateInstance()
    {
        // time to find our marketing classes
        foreach( Assembly assembly in System.AppDomain.CurrentDomain.GetCachedAssemblies() )
        {
            foreach( System.Type type in assembly.GetCachedTypes() )
            {
                // we want only classes that implement IMarketingObject
                if( type.GetInterface( "IMarketingObject" ) != null &&
                    !m_objects.ContainsKey( type.Name ) )
                {
                    // The type needs a public parameterless constructor. An abstract type or an
                    // interface makes CreateInstance throw, and nothing here catches that.
                    IMarketingObject obj_instance = System.Activator.CreateInstance( type ) as IMarketingObject;

                    if( obj_instance != null )
                    {
                        obj_instance.Initialize();
                        // Awake is invoked by name through reflection, so a marketing object only
                        // needs a public method called Awake; one without it is skipped silently.
                        Invoke( obj_instance, "Awake" );

                        // add this instance to the internal dictionary
                        m_objects.Add( type.Name, obj_instance );
                    }
                }
            }
        }
    }

    protected void Invoke( string a_type, string a_function, params object[] a_params )
    {
        IMarketingObject value = null;

        if( m_objects.TryGetValue( a_type, out value ) == true )
        {
            Invoke( value, a_function, a_params );
        }
    }

    protected void Invoke( IMarketingObject a_marketingObject, string a_function, params object[] a_params )
    {
        // GetMethod by name alone throws AmbiguousMatchException if the object has overloads of
        // a_function.
        System.Reflection.MethodInfo method = a_marketingObject.GetType().GetMethod( a_function );
        
        if( method != null )
        {
            method.Invoke( a_marketingObject, a_params );
        }
    }

    protected TRet Invoke<TRet>( string a_type, string a_function, params object[] a_params )
    {
        TRet lRetVal = default(TRet);
        IMarketingObject lMarketingObject = null;

        if( m_objects.TryGetValue( a_type, out lMarketingObject ) == true )
        {
            return Invoke<TRet>( lMarketingObject, a_function, a_params );
        }
        return lRetVal;
    }

    protected TRet Invoke<TRet>( IMarketingObject a_marketingObject, string a_function, params object[] a_params )
    {
        TRet lRetVal = default(TRet);

        MethodInfo lMethod = a_marketingObject.GetType().GetMethod( a_function );
       
        if( lMethod != null )
        {
            object lResult = lMethod.Invoke( a_marketingObject, a_params );

            // A method that returns null or void gives a null result, which is never "is TRet"; it
            // is returned as default(TRet) when that default is null, and throws otherwise.
            if ( lResult is TRet )
            {
                lRetVal = (TRet)lResult;
            }
            else if ( lResult != null || lRetVal != null )
            {
                //throw error which return type not supported
                throw new System.Exception("Wrong return type");
            }
        }
        return lRetVal;
    }

    public void Set<TProp>( string a_type, string a_property, TProp a_value )
    {
        IMarketingObject value = null;

        if( m_objects.TryGetValue( a_type, out value ) == true )
        {
            PropertyInfo lPropertyInfo = value.GetType().GetProperty( a_property );
            
            // The property type must match TProp exactly. A derived or convertible type is ignored
            // silently, with no exception, unlike Get.
            if( lPropertyInfo != null && lPropertyInfo.PropertyType == typeof( TProp ) )
            {
                lPropertyInfo.SetValue( value, a_value, null);
            }
        }
    }
    public TProp Get<TProp>( string a_type, string a_property )
    {
        TProp lRetVal = default(TProp);
        IMarketingObject value = null;

        if ( m_objects.TryGetValue( a_type, out value ) == true )
        {
            PropertyInfo lPropertyInfo = value.GetType().GetProperty( a_property );

            // An unknown object or an unknown property returns default(TProp). Only a property
            // that exists with a different type throws.
            if( lPropertyInfo != null && lPropertyInfo.PropertyType == typeof( TProp ) )
            {
                lRetVal = (TProp)lPropertyInfo.GetValue( value, null );
            }
            else 
            {
                if ( lPropertyInfo != null  )
                {
                    throw new System.Exception("Wrong return type");
                }
            }
        }
        return lRetVal;
    }

    public T GetMarketingObject<T>() where T : IMarketingObject
    {
        IMarketingObject value = null;

        // Looks up by typeof(T).Name, so T must be the concrete class that was registered, not a
        // base class or interface.
        m_objects.TryGetValue( typeof( T ).Name, out value );

        if( value is T )
        {
            return (T)value;
        }

        return default( T );
    }


    protected override void OnDestroy()
    {
        foreach( IMarketingObject obj_instance in m_objects.Values )
        {
            Invoke( obj_instance, "OnDestroy" );
        }

        base.OnDestroy();
    }

    void OnApplicationPause( bool a_pause )
    {
        foreach(IMarketingObject obj_instance in m_objects.Values)
        {
            Invoke( obj_instance, "OnApplicationPause", a_pause );
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // The objects already got Awake during creation. If this runs after OnCreateInstance, each
        // object receives Awake a second time.
        foreach( IMarketingObject obj_instance in m_objects.Values )
        {
            Invoke(obj_instance, "Awake");
        }
    }

    void OnDisable()
    {
        foreach(IMarketingObject obj_instance in m_objects.Values)
        {
            Invoke( obj_instance, "OnDisable" );
        }
    }

}

using UnityEngine;
using System;
using System.Reflection;

namespace Platform.CSR
{
  /// <summary>
  /// StringConversion provides methods to convert a string to a particular 
  /// type, relying upon the type to handle the conversion.
  /// </summary>
  public static class StringConversion  
  {
    /// <summary>
    /// Does the specified object exist in the inherited class structure of type
    /// </summary>
    /// <param name="a_object">Specified object</param>
    /// <param name="a_type">Specified type to compare to</param>
    /// <returns>
    /// True - Object's type is the same or inherited of the type otherwise false
    /// </returns>
    public static bool IsObjectOfType(object a_object, Type a_type)
    {
      if (a_object == null || !a_type.IsAssignableFrom(a_object.GetType()) )
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Method to attempt to retrieve the desired object type from the inputted string
    /// </summary>
    /// <param name="a_objectType">Type of object we wish to retrieve</param>
    /// <param name="a_inputString">String we wish to use to create the object of the desired type</param>
    /// <param name="a_error">Any errors we receive along the way</param>
    /// <returns>Object we were able to create from the specified type and string</returns>
    public static object TryGetObjectFromString(Type a_objectType, string a_inputString, ref string a_error)
    {
      // First get basic types (String, Primitives)
      if (a_objectType.FullName == BasicReflectionTypes.StringType.FullName)
        return a_inputString;
      
      object retrievedObject = TryGetObjectUsingPrimitive(a_objectType, a_inputString, ref a_error);
      // Each later strategy runs only while nothing was produced and no error was set, so the
      // first strategy to either succeed or fail decides the result. A failing primitive parse
      // stops the chain, and ConvertFromString is never tried for a primitive type.
      if (retrievedObject == null && string.IsNullOrEmpty(a_error))
      {
        // Check for IStringConvertible
        retrievedObject = TryGetObjectUsingStringConvertible(a_objectType, a_inputString, ref a_error);
      }

      if(retrievedObject == null && string.IsNullOrEmpty(a_error))
      {
        // Try the the ConvertFromString() method
        retrievedObject = TryGetObjectUsingReflection(a_objectType, a_inputString, ref a_error);
      }

      // IStringConvertible types are already handled by the earlier step, which either returns an
      // object or sets an error, so in practice this step only adds Vector3 support.
      if (retrievedObject == null && string.IsNullOrEmpty(a_error))
      {
        // Try to process specific class defines
        retrievedObject = TryGetObjectUsingManualDefines(a_objectType, a_inputString, ref a_error);
      }

      // Every earlier step may leave the result null with no error, for example when the type is
      // neither primitive, IStringConvertible, nor has ConvertFromString. IsObjectOfType treats
      // null as a mismatch, so that case ends here with an "Unknown" error rather than a silent
      // null.
      if (string.IsNullOrEmpty(a_error) && 
        !IsObjectOfType(retrievedObject, a_objectType))
      {
        a_error = string.Format("Unknown - Object type retrieved[{0}] is not of type[{1}]", retrievedObject, a_objectType);
      }

      return retrievedObject;
    }

    /// <summary>
    /// Method to attempt to retrieve the desired object type from the inputted string using primitives
    /// </summary>
    /// <param name="a_objectType">Type of object we wish to retrieve</param>
    /// <param name="a_inputString">String we wish to use to create the object of the desired type</param>
    /// <param name="a_error">Any errors we receive along the way</param>
    /// <returns>Object we were able to create from the specified type and string</returns>
    public static object TryGetObjectUsingPrimitive(Type a_objectType, string a_inputString, ref string a_error)
    {
      object retrievedObject = null;
      if (a_objectType.IsPrimitive)
      {
        if (BasicReflectionTypes.BoolType.IsAssignableFrom(a_objectType))
        {
          // Only "1", "t", "true", "0", "f" and "false" are accepted, case-insensitively. Any
          // other text leaves the result null with no error here, so the type check below reports
          // it.
          string loweredString = a_inputString.ToLower();
          if (loweredString == "1" || loweredString == "t" || loweredString == "true")
            retrievedObject = true;
          else if (loweredString == "0" || loweredString == "f" || loweredString == "false")
            retrievedObject = false;
        }
        else
        { // Handle all other primitives  
          try
          {
            // ChangeType uses the current culture, so a decimal separator such as "1.5" versus
            // "1,5" depends on the machine's locale.
            retrievedObject = Convert.ChangeType(a_inputString, a_objectType);
          }
          catch (Exception ex)
          {
            a_error = "IsPrimitive Exception - " + ex.Message;
          }
        }

        // The error check comes first so that a parse exception message is not overwritten by the
        // more generic type-mismatch message.
        if(string.IsNullOrEmpty(a_error) &&
          !IsObjectOfType(retrievedObject, a_objectType))
        {
          a_error = string.Format("IsPrimitive supported for type[{0}] but object retrieved is not valid[{1}]", a_objectType, retrievedObject);
        }
      }

      return retrievedObject;
    }

    /// <summary>
    /// Method to attempt to retrieve the desired object type from the inputted string using IStringConvertible
    /// </summary>
    /// <param name="a_objectType">Type of object we wish to retrieve</param>
    /// <param name="a_inputString">String we wish to use to create the object of the desired type</param>
    /// <param name="a_error">Any errors we receive along the way</param>
    /// <returns>Object we were able to create from the specified type and string</returns>
    public static object TryGetObjectUsingStringConvertible(Type a_objectType, string a_inputString, ref string a_error)
    {
      object retrievedObject = null;
      if (typeof(IStringConvertible).IsAssignableFrom(a_objectType))
      {
        retrievedObject = GetIStringConvertibleObject(a_objectType, a_inputString, ref a_error);
        if(string.IsNullOrEmpty(a_error) &&
          !IsObjectOfType(retrievedObject, a_objectType))
        {
          a_error = string.Format("IStringConvertible supported for type[{0}] but object retrieved is not valid[{1}]", a_objectType, retrievedObject);
        }
      }

      return retrievedObject;
    }
    

    /// <summary>
    /// Method to attempt to retrieve the desired object type from the inputted string using reflection on the ConvertFromString() method
    /// </summary>
    /// <param name="a_objectType">Type of object we wish to retrieve</param>
    /// <param name="a_inputString">String we wish to use to create the object of the desired type</param>
    /// <param name="a_error">Any errors we receive along the way</param>
    /// <returns>Object we were able to create from the specified type and string</returns>
    public static object TryGetObjectUsingReflection(Type a_objectType, string a_inputString, ref string a_error)
    {
      object retrievedObject = null;
      MethodInfo mi = null;
      try
      {
        // Only a static method taking exactly one string parameter matches. Public and non-public
        // methods are both found, but inherited statics are not, because FlattenHierarchy is not
        // set.
        mi = a_objectType.GetMethod("ConvertFromString", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { BasicReflectionTypes.StringType }, null); 
        if (mi != null)
          retrievedObject = mi.Invoke(null, new object[]{a_inputString});  
      }
      catch (Exception ex)
      {
        // Invoke wraps exceptions thrown by the target method, so this message is usually the
        // generic invocation wrapper text rather than the inner cause.
        a_error = "Reflection.ConvertFromString Exception - " + ex.Message;
      }

      // When no ConvertFromString method exists, mi is null and the step must stay silent, leaving
      // the result null with no error, so the manual defines still get a turn.
      if(mi != null && string.IsNullOrEmpty(a_error) && 
        !IsObjectOfType(retrievedObject, a_objectType))
      {
        a_error = string.Format("Reflection.ConvertFromString supported for type[{0}] but object retrieved is not valid[{1}]", a_objectType, retrievedObject);
      }
      
      return retrievedObject;
    }

    /// <summary>
    /// Method to attempt to retrieve the desired object type from the inputted string using specific manual defines
    /// </summary>
    /// <param name="a_objectType">Type of object we wish to retrieve</param>
    /// <param name="a_inputString">String we wish to use to create the object of the desired type</param>
    /// <param name="a_error">Any errors we receive along the way</param>
    /// <returns>Object we were able to create from the specified type and string</returns>
    public static object TryGetObjectUsingManualDefines(Type a_objectType, string a_inputString, ref string a_error)
    {
      bool fromManual = true;
      object retrievedObject = null;
      try
      {
        // unity types specific serialization
        if (typeof(IStringConvertible).IsAssignableFrom(a_objectType))
        {
          retrievedObject = GetIStringConvertibleObject(a_objectType, a_inputString, ref a_error);
        }
        else if (a_objectType == typeof(Vector3))
        {
          retrievedObject = ConvertToVector3(a_inputString, ref a_error);
        }
        else
        {
          // Marks types that no manual define handles, so a null result does not turn into an
          // error here and the caller's final check reports it instead.
          fromManual = false;
        }
      }
      catch (Exception ex)
      {
        a_error = "ManualDefine Exception- " + ex.Message;
      }
      
      if(fromManual && 
        string.IsNullOrEmpty(a_error) && 
        !IsObjectOfType(retrievedObject, a_objectType))
      {
        a_error = string.Format("ManualDefine supported for type[{0}] but object retrieved is not valid[{1}]", a_objectType, retrievedObject);
      }
        
      return retrievedObject;
    }

    /// <summary>
    /// Method to attempt to retrieve the object from an IStringConvertible that is of the desired type
    /// </summary>
    /// <param name="a_objectType">Type of object we wish to retrieve</param>
    /// <param name="a_inputString">String we wish to use to create the object of the desired type</param>
    /// <param name="a_error">Any errors we receive along the way</param>
    /// <returns>Object we were able to create from the specified type and string</returns>
    private static object GetIStringConvertibleObject(Type a_objectType, string a_inputString, ref string a_error)
    {
      object retrievedObject = null; // invalid
      try
      {
        // Needs a public parameterless constructor; abstract types, interfaces or a missing
        // constructor throw and are reported through the catch below.
        IStringConvertible stringConvertible = (IStringConvertible)Activator.CreateInstance(a_objectType);
        if (stringConvertible == null)
        {
          a_error = string.Format("Unable to create instance of IStringConvertible[{0}]", a_objectType);
        }
        else
        {
          // The instance is only a converter; the object it returns is what the caller gets, and
          // it need not be the same instance.
          retrievedObject = stringConvertible.ConvertFromString(a_inputString);
        }
      }
      catch (Exception e)
      {
        a_error = "IStringConvertible Exception - " + e.Message;
      }
      return retrievedObject;
    }

    /// <summary>
    /// function to convert the given string into a Vector3.
    /// </summary>
    /// <param name="a_string">String to convert into a vector3</param>
    /// <param name="a_error">Any issues we encounter along the way</param>
    /// <returns>The parsed vector, or zero when the string is invalid</returns>
    public static Vector3 ConvertToVector3(string a_string, ref string a_error)
    {
      // null or empty? return zero.
      if (string.IsNullOrEmpty(a_string))
      {
        a_error = "ConvertToVector3 - String is null";
        return Vector3.zero;
      }

      // remove any possible junk
      string trimmedString = a_string.Trim(' ', '(', ')');
      string[] args = trimmedString.Split(',');
      // "1,2" gives 2 parts and "1,2,3,4" gives 4; both are rejected. Because Split(',') is used,
      // a locale with comma decimals cannot be written here.
      if (args.Length != 3)
      {
        a_error = string.Format("ConvertToVector3 - Splitting trimmedString[{0}] into args does not create 3 args, argCount[{1}]", trimmedString, args.Length);
        return Vector3.zero;
      }

      // set our default xyz
      float x = 0, y = 0, z = 0;

      // get each value and assign. if cant parse -- invalid.
      for (int i = 0; i < args.Length; ++i)
      {
        // Errors accumulate in a_error, which is checked before each part is parsed, so a
        // non-empty a_error coming in from the caller makes even valid input fail.
        object parsedPart = TryGetObjectUsingPrimitive(BasicReflectionTypes.FloatType, args[i], ref a_error);
        if (!string.IsNullOrEmpty(a_error) || parsedPart == null)
          return Vector3.zero;

        // Parts are assigned by position: the first part becomes x, the second y and the third z.
        // For example, "(1, 2.5, -3)" gives (1, 2.5, -3).
        if (i == 0)
          x = (float)parsedPart;
        else if (i == 1)
          y = (float)parsedPart;
        else if (i == 2) 
          z = (float)parsedPart;
      }

      // construct the vector. valid!
      return new Vector3(x, y, z);
    }    
  }
}

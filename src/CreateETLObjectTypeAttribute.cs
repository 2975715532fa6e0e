using System;

/// <summary>
/// Wrapper for custom ETL type strings attached to packets.
/// </summary>
[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = false )]
public class CreateETLObjectTypeAttribute : Attribute {

	/// <summary>
	/// Initializes a new instance of the <see cref="CreateETLObjectTypeAttribute"/> class.
	/// </summary>
	/// <param name="a_etlType">The custom ETL type string.</param>
	public CreateETLObjectTypeAttribute( string a_etlType ) { ObjectType = a_etlType; }
	
	/// <summary>
	/// Gets the type of the object.
	/// </summary>
	public string ObjectType { get; private set; }
}

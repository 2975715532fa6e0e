/*
 * Wraps a struct in an object that several holders share; an omitted argument means default(T).
 */
using System.Runtime.InteropServices;

public class RefValue<T> where T : struct {
	//
	// CONSTRUCTORS
	//
	public RefValue( [Optional] T a_value ) {
		Value = a_value;
	}
	
	
	
	//
	// MEMBER METHODS
	//
	public T Value {get; set;}
}

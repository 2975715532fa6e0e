public static class String_Extension {
	//
	// MEMBER METHODS
	//
	/// @brief Return NULL if this value is NULL or empty (ie, ""); otherwise return this value.
	public static string NullIfEmpty( this string a_value ) {
		return( !string.IsNullOrEmpty( a_value ) ? a_value : null );
	}
	
	/// @brief Return NULL if this value is NULL, empty (ie, ""), or whitespace (such as " \n "); otherwise return this value.
	public static string NullIfWhitespace( this string a_value ) {
		// Trim() is applied only to test for content; a non-blank value is returned with its
		// surrounding whitespace intact.
		return( !string.IsNullOrEmpty( a_value ) && a_value.Trim().Length != 0 ? a_value : null );
	}
}

namespace ServerShared
{
	/// <summary>
	/// Operators used in expression trees
	/// </summary>
	public enum OPERATOR_TYPE
	{
		/// <summary>
		/// Unknown operator type
		/// </summary>
		OPERATOR_UNKNOWN = -1,
		/// <summary>
		/// Equality operator
		/// </summary>
		OPERATOR_EQUALS = 0,
		/// <summary>
		/// Greater than operator
		/// </summary>
		OPERATOR_GREATER_THAN = 1,
		/// <summary>
		/// Less than operator
		/// </summary>
		OPERATOR_LESS_THAN = 2,
		/// <summary>
		/// Greater than or equal operator
		/// </summary>
		OPERATOR_GREATER_THAN_EQ = 3,
		/// <summary>
		/// Less than or equal operator
		/// </summary>
		OPERATOR_LESS_THAN_EQ = 4
	}
}

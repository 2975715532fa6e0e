/// <summary>
/// Saved pairing of a requirement with an integer result value.
/// </summary>
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class RequirementState
{
	public Requirement m_requirement = null;
	public int m_result;

	public RequirementState()
	{
	}
}

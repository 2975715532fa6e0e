/// <summary>
/// Requirement state that also records whether the list has finished.
/// </summary>
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class RequirementListState : RequirementState
{
	public bool m_finished = false;

	public RequirementListState()
	{}
}

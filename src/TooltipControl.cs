using UnityEngine;

//===============================================================================

//This class should exists on any component that has a tooltip that will be shown
public class TooltipControl : MonoBehaviour
{
    [SerializeField] private TooltipView.TooltipViewInfo m_toolTipInfo;

    //=========================================================================

    public TooltipView.TooltipViewInfo ToolTipInfo
    {
        get
        {
            return m_toolTipInfo;
        }
    }

    public void DisplayTooltip()
    {
        if (m_toolTipInfo != null)
        {
            TooltipView.DisplayTooltip(m_toolTipInfo);
        }
    }
}

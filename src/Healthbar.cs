/*
 * Each frame, shows the current fight's enemy health as a fill bar tinted from red toward green,
 * plus a label. The label holds the abbreviated current health followed by a localized HP suffix,
 * or a localized dead text once health reaches zero. With no game, fight or simulation, the bar
 * empties and the label clears. The enemy name label is set from outside and cleared on Start.
 */
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class Healthbar : MonoBehaviour
{
    [SerializeField] private Image m_fill =null;
    [SerializeField] private Text m_enemyName = null;
    [SerializeField] private Text m_enemyHP = null;
    [SerializeField] private LocalizationText m_hpText = null;
    [SerializeField] private LocalizationText m_enemyDeadText = null;
    
    void Start()
    {
        ClearEnemyName();
    }

    void Update()
    {
        if(Game.instance == null)
        {
            m_fill.fillAmount = 0.0f;
            m_enemyHP.text = string.Empty;
            return;
        }

        if(Game.instance.CurrentFight == null)
        {
            m_fill.fillAmount = 0.0f;
            m_enemyHP.text = string.Empty;
            return;
        }

        FightData fightData = Game.instance.CurrentFight;
        if (fightData.Sim == null)
        {
            m_fill.fillAmount = 0.0f;
            m_enemyHP.text = string.Empty;
            return;
        }
        
        // Clamping keeps both the fill amount and the colour blend in 0..1. For example, 1.3
        // becomes 1 (full, green) and -0.2 becomes 0, which shows the dead text.
        float healthPercent = Mathf.Clamp01((float)fightData.Sim.HealthPercent);
        m_fill.color = Color.Lerp(Color.red, Color.green, healthPercent);
        m_fill.fillAmount = healthPercent;

        if(healthPercent <= 0.0f)
        {
            m_enemyHP.text = m_enemyDeadText.Text;
        }
        else
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(fightData.Sim.curHealth));
            sb.Append(" ");
            sb.Append(m_hpText.Text);

            m_enemyHP.text = sb.ToString();
        }
    }

    public void SetEnemyName(string a_name)
    {
        // The name label is optional; with none assigned, calls do nothing.
        if (m_enemyName == null)
        {
            return;
        }

        m_enemyName.text = !string.IsNullOrEmpty(a_name) ? a_name : string.Empty;
    }

    public void ClearEnemyName()
    {
        SetEnemyName(null);
    }
}

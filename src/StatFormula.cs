/*
 * A read-only stat whose value is computed from a Formula. It observes the formula, and on each
 * OnDirty it converts the formula's value to T with the stored rounding mode and round-to value,
 * then clears Dirty.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class StatFormula<T> : Stat<T>
{
    private Formula m_formula;
    private BigInteger.RoundingModeType m_roundMode;
    private long m_roundTo;

    public StatFormula( string n, string expression, BigInteger.RoundingModeType rnd, StatsTable table, long rTV = 0 ) : base( n )
    {
        m_roundMode = rnd;
        m_roundTo = rTV;
        m_formula = new Formula( expression, typeof( T ), m_roundMode, rTV, table );
        m_formula.AddObserver( this );
        // Evaluated at once so Value is valid right after construction.
        OnDirty();
    }

    public StatFormula( string n, Formula f, BigInteger.RoundingModeType rnd, long rTV = 0 ) : base( n )
    {
        m_roundTo = rTV;
        m_roundMode = rnd;
        m_formula = f;
        m_formula.AddObserver( this );
        OnDirty();
    }

    public Formula Formula
    {
        get { return m_formula; }
    }

    protected override void OnDirty()
    {
        Value = ( T ) StatMath.StatOperation.ConvertTo<T>( m_formula.Value, m_roundMode, m_roundTo );
        base.OnDirty();
        Dirty = false;
    }

    /// <summary>
    /// Value comes only from the formula, so direct changes are rejected.
    /// </summary>
    public override void Add( T a_v )
    {
        throw new System.NotSupportedException();
    }

    public override void Subtract( T a_v )
    {
        throw new System.NotSupportedException();
    }

    public override void Set( T a_v )
    {
        throw new System.NotSupportedException();
    }

    public override void StopObserving() 
    { 
		m_formula.RemoveObserver( this ); 
	}

    public override void RefreshDependents( StatsTable table )
    {
        m_formula.RefreshDependents( table );
        Dirty = true;
    }

    public string FormulaString
    {
        get
        {
            return m_formula.FormulaString;
        }
    }

    /// <summary>
    /// Reuses a stat already in the table under this name. Otherwise, a formula that depends on
    /// none of the variables becomes a constant holding the current value, and one that does is
    /// rebuilt from the isolated formula. The new stat is added to the table before it is returned.
    /// </summary>
    public override Stat Isolate( List<string> a_variables, StatsTable table )
    {
        Stat<T> stat = table.TryGetStat<T>( this.Name );
        if ( stat != null )
        {
            return stat;
        }

        if ( !m_formula.DependsOn( a_variables ) )
        {
            stat = new Stat<T>( this.Name, this.Value );
        }
        else
        {
            stat = new StatFormula<T>( this.Name, m_formula.Isolate( a_variables, table ), m_roundMode, m_roundTo );
        }
        table.AddStat( stat, true );
        return stat;
    }

    public override bool DependsOn( List<string> a_variables )
    {
        return m_formula.DependsOn( a_variables );
    }
}

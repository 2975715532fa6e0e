/*
 * Parses a formula text of numbers, stat names, parentheses and the operators + - * / ^ < > into a
 * node tree, then evaluates, prints, observes and reduces that tree. ParseFormula tries one
 * operator family per pass, loosest first (+ -, then * /, then ^, then < >), and finally a lone
 * operand. TryParseExpression finds a split operator outside parentheses and parses both sides
 * recursively. Leaves are NumNode<T> constants and StatNode<T> stat wrappers; OpNode<T> combines
 * two children, with T chosen by MakeNode from the operand types and resultType. Value,
 * FormulaString, the observer methods, RefreshDependents, Isolate, DependsOn and Simplify all
 * recurse from m_root.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// ORDER OF OPERATIONS
/// 1) Addition/Subtraction
/// 2) Multiplication/Division
/// 3) Exponentiation
/// 4) Minimum/Maximum
/// </summary>
public class Formula
{
    /// <summary>
    /// Thrown throughout parsing to signal a malformed formula. ParseFormula catches this type and
    /// turns it into a null node, so a bad formula leaves Valid false instead of failing the
    /// constructor.
    /// </summary>
    public class InvalidFormulaException : ArgumentException
    {
        public InvalidFormulaException()
        {
        }

        public InvalidFormulaException(string message)
            : base(message)
        {
        }

        public InvalidFormulaException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    // ----------------------------
    // --- Abstract base class
    // ----------------------------

    public abstract class FormulaNode
    {
        /// <summary>
        /// Classifies a node for FormulaString parenthesisation: leaves are SingleElement, + and -
        /// are AddSub, * and / are MulDiv, and ^, &lt; and &gt; fall under Other.
        /// </summary>
        public enum GroupingEnum
        {
            SingleElement,
            AddSub,
            MulDiv,
            Other
        }

        /// <summary>
        /// The value type T of the node, set by each generic subclass. MakeNode compares these to
        /// pick the type of a new operation node; for example, a double operand makes a non-big
        /// result a double operation.
        /// </summary>
        public System.Type m_type;

        public FormulaNode(System.Type t)
        {
            m_type = t;
        }

        public abstract GroupingEnum GetGrouping();

        public abstract object Value { get; }

        public abstract void AddObserver(DirtyObserver observer);
        public abstract void RemoveObserver(DirtyObserver observer);
        public abstract void RefreshDependents(StatsTable table);

        // Returns a new node with all variables except a_variables replaced by constants
        public abstract Formula.FormulaNode Isolate(List<string> a_variables, StatsTable table);
        /// <summary>
        /// Folds constant subtrees into NumNode constants. An OpNode rewrites its own children
        /// while doing so, and the returned node replaces the caller's reference.
        /// </summary>
        public abstract Formula.FormulaNode Simplify();
        /// <summary>
        /// True when the node reads any stat named in a_variables, either directly or through that
        /// stat's own dependencies.
        /// </summary>
        public abstract bool DependsOn(List<string> a_variables);

        public virtual string FormulaString
        {
            get
            {
                return "NO DATA";
            }
        }
    }

    /// <summary>
    /// Untyped base for constants, so OpNode.Simplify can test a child with an as-cast to NumNode
    /// without knowing its T.
    /// </summary>
    public abstract class NumNode : FormulaNode
    {
        public NumNode(System.Type t) : base(t)
        {
        }
    }

    // ----------------------------
    // --- Constant Node
    // ----------------------------

    public class NumNode<T> : NumNode
    {
        private T m_value;

        public NumNode(T v) : base(typeof(T))
        {
            m_value = v;
        }

        public override GroupingEnum GetGrouping()
        {
            return GroupingEnum.SingleElement;
        }

        public override string FormulaString
        {
            get
            {
                return m_value.ToString();
            }
        }

        public override object Value
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// A constant never changes, so there is nothing to observe or rebind in these three
        /// members.
        /// </summary>
        public override void AddObserver(DirtyObserver observer)
        {
        }

        public override void RemoveObserver(DirtyObserver observer)
        {
        }

        public override void RefreshDependents(StatsTable table)
        {
        }

        /// <summary>
        /// A constant has nothing to isolate, so a new node holding the same value is returned and
        /// the isolated tree does not reuse this node.
        /// </summary>
        public override FormulaNode Isolate(List<string> a_variables, StatsTable table)
        {
            return new NumNode<T>(m_value);
        }

        public override bool DependsOn(List<string> a_variables)
        {
            return false;
        }

        public override FormulaNode Simplify()
        {
            return this;
        }
    }

    // ----------------------------
    // --- Stat Node
    // ----------------------------

    public class StatNode<T> : FormulaNode
    {
        private Stat<T> m_stat;

        public StatNode(Stat<T> stat) : base(typeof(T))
        {
            m_stat = stat;
        }

        public override object Value
        {
            get
            {
                return m_stat.Value;
            }
        }

        public override void AddObserver(DirtyObserver observer)
        {
            m_stat.AddObserver(observer);
        }

        public override void RemoveObserver(DirtyObserver observer)
        {
            m_stat.RemoveObserver(observer);
        }
        
        public override void RefreshDependents(StatsTable table)
        {
            // Rebinds to the stat of the same name in the given table, so from then on Value,
            // FormulaString and the observer calls go to that table's stat.
            m_stat = table.GetStat<T>(m_stat.Name);
        }

        public override GroupingEnum GetGrouping()
        {
            return GroupingEnum.SingleElement;
        }

        public override string FormulaString
        {
            get
            {
                // Shows the stat's name followed by its current value; for example, a stat named
                // Gold holding 50 prints as Gold(50).
                return m_stat.Name + "(" + m_stat.Value.ToString() + ")";
            }
        }

        public override FormulaNode Isolate(List<string> a_variables, StatsTable table)
        {
            // A stat that neither is one of a_variables nor depends on one is frozen into a
            // constant holding its current value. Otherwise the stat itself is isolated and
            // wrapped in a new node.
            if( !DependsOn(a_variables) )
            {
                return new NumNode<T>(m_stat.Value);
            }
            else
            {
                return new StatNode<T>(m_stat.Isolate(a_variables, table) as Stat<T>);
            }
        }

        public override bool DependsOn(List<string> a_variables)
        {
            // Checks the stat's own name first, then asks the stat whether any of its inputs are
            // in the list.
            return a_variables.Contains(m_stat.Name) || m_stat.DependsOn(a_variables);
        }

        public override FormulaNode Simplify()
        {
            return this;
        }
    }

    // ----------------------------
    // --- Operation Node
    // ----------------------------

    public class OpNode<T> : FormulaNode
    {
        /// <summary>
        /// Operator and operands of a binary operation. The rounding mode and rounding value are
        /// passed to StatOperation on every evaluation and are carried over by Isolate.
        /// </summary>
        private StatMath.Operator m_op;
        private FormulaNode m_lhs;
        private FormulaNode m_rhs;

        private BigInteger.RoundingModeType m_round;
        private long m_roundToValue;

        public OpNode(StatMath.Operator op, FormulaNode lhs, FormulaNode rhs,
            BigInteger.RoundingModeType round, long roundToValue) : base(typeof(T))
        {
            m_op = op;
            m_lhs = lhs;
            m_rhs = rhs;
            m_round = round;
            m_roundToValue = roundToValue;
        }

        public override object Value
        {
            get
            {
                // Evaluated on every read, with nothing cached: both children are evaluated
                // recursively and combined as T.
                return StatMath.StatOperation.Perform<T>(m_op, m_lhs.Value, m_rhs.Value, m_round, m_roundToValue);
            }
        }

        public override void AddObserver(DirtyObserver observer)
        {
            // Forwards to both children, so an observer is handed to the stat of each StatNode
            // leaf, once for each time that leaf occurs in the tree.
            m_lhs.AddObserver(observer);
            m_rhs.AddObserver(observer);
        }

        public override void RemoveObserver(DirtyObserver observer)
        {
            m_lhs.RemoveObserver(observer);
            m_rhs.RemoveObserver(observer);
        }

        public override void RefreshDependents(StatsTable table)
        {
            m_lhs.RefreshDependents(table);
            m_rhs.RefreshDependents(table);
        }

        protected string opString()
        {
            switch( m_op )
            {
                case StatMath.Operator.Addition:            return "+";
                case StatMath.Operator.Subtraction:         return "-";
                case StatMath.Operator.Multiplication:      return "*";
                case StatMath.Operator.Division:            return "/";
                case StatMath.Operator.Maximum:             return ">";
                case StatMath.Operator.Minimum:             return "<";
                case StatMath.Operator.Exponentiation:      return "^";
                default: return "NOOP";
            }
        }

        public override GroupingEnum GetGrouping()
        {
            switch( m_op )
            {
                case StatMath.Operator.Addition:
                case StatMath.Operator.Subtraction:
                    return GroupingEnum.AddSub;

                case StatMath.Operator.Multiplication:
                case StatMath.Operator.Division:
                    return GroupingEnum.MulDiv;

                default:
                    return GroupingEnum.Other;
            }
        }

        public override string FormulaString
        {
            get
            {
                // A child is written bare when it is a leaf, or when it belongs to the same
                // add/sub or mul/div group as this node; otherwise it goes in parentheses. For
                // example, (a+b)*c prints the sum in parentheses because AddSub differs from
                // MulDiv.
                GroupingEnum currentGrouping = GetGrouping();
                string str = string.Empty;

                GroupingEnum groupingLHS = m_lhs.GetGrouping();
                switch( groupingLHS )
                {
                    case GroupingEnum.SingleElement:
                        str += m_lhs.FormulaString;
                        break;

                    case GroupingEnum.AddSub:
                    case GroupingEnum.MulDiv:
                        if( groupingLHS != currentGrouping )
                        {
                            str += "(" + m_lhs.FormulaString + ")";
                        }
                        else
                        {
                            str += m_lhs.FormulaString;
                        }
                        break;

                    // Children using ^, < or > are always parenthesised, whatever this node's
                    // operator.
                    default:
                        str += "(" + m_lhs.FormulaString + ")";
                        break;
                }

                str += " " + opString() + " ";

                GroupingEnum groupingRHS = m_rhs.GetGrouping();
                switch( groupingRHS )
                {
                    case GroupingEnum.SingleElement:
                        str += m_rhs.FormulaString;
                        break;

                    case GroupingEnum.AddSub:
                    case GroupingEnum.MulDiv:
                        if( groupingRHS != currentGrouping )
                        {
                            str += "(" + m_rhs.FormulaString + ")";
                        }
                        else
                        {
                            str += m_rhs.FormulaString;
                        }
                        break;

                    default:
                        str += "(" + m_rhs.FormulaString + ")";
                        break;
                }

                return str;
            }
        }

        public override FormulaNode Isolate(List<string> a_variables, StatsTable table)
        {
            // Builds a new node over isolated copies of both children, keeping the operator and
            // rounding settings. Folding any resulting constants is left to Simplify.
            return new OpNode<T>(m_op, m_lhs.Isolate(a_variables, table), m_rhs.Isolate(a_variables, table), m_round, m_roundToValue);
        }

        public override bool DependsOn(List<string> a_variables)
        {
            return m_lhs.DependsOn(a_variables) || m_rhs.DependsOn(a_variables);
        }

        public override FormulaNode Simplify()
        {
            // Children are simplified first and stored back into this node, so the tree below is
            // rewritten in place even when this node itself cannot be folded.
            m_lhs = m_lhs.Simplify();
            NumNode lhsNum = m_lhs as NumNode;

            m_rhs = m_rhs.Simplify();
            NumNode rhsNum = m_rhs as NumNode;

            // if one is a stat, we cannot simplify
            if( lhsNum == null || rhsNum == null)
            {
                // At least one side still reads a stat or is an operation that could not be
                // folded, so this node stays.
                return this;
            }

            // Both sides are constants, so the operation is evaluated now through Value and
            // converted to T with this node's rounding mode. For example, 2 * 3 under OpNode<long>
            // becomes NumNode<long> holding 6.
            return new NumNode<T>((T)StatMath.StatOperation.ConvertTo<T>(this.Value, m_round, 0));
        }
    }

    // ----------------------------
    // --- Variables and Methods
    // ----------------------------

    // ------------------------
    // Variables
    // ------------------------

    private FormulaNode m_root;

    /// <summary>
    /// True only when parsing produced a root. Value, AddObserver, RemoveObserver and
    /// RefreshDependents check it, and the setter is public.
    /// </summary>
    public bool Valid { get; set; }

    // ------------------------
    // Methods
    // ------------------------

    // Empty constructor, need to have more flexible class design for nested classes
    private Formula()
    {
    }

    /// <summary>
    /// Any InvalidFormulaException raised while parsing yields a null root and Valid false, rather
    /// than an exception from this constructor. A null or empty formula also leaves Valid false.
    /// </summary>
    public Formula(string formula, System.Type resultType, 
        BigInteger.RoundingModeType round, long roundToValue, StatsTable table )
    {
        m_root = ParseFormula(formula, resultType, round, roundToValue, table);
        Valid = m_root != null;
    }

    public object Value
    {
        get
        {
            // An invalid formula evaluates to a boxed long zero, whatever resultType was
            // requested.
            if( !Valid )
            {
                return (long)0;
            }
            return m_root.Value;
        }
    }

    public string FormulaString
    {
        get
        {
            return m_root.FormulaString;
        }
    }

    public void AddObserver(DirtyObserver observer)
    {
        if( Valid )
        {
            // This and the next two methods forward to the whole tree; on an invalid formula they
            // do nothing.
            m_root.AddObserver(observer);
        }
    }

    public void RemoveObserver(DirtyObserver observer)
    {
        if( Valid )
        {
            m_root.RemoveObserver(observer);
        }
    }

    public void RefreshDependents(StatsTable table)
    {
        if( Valid )
        {
            m_root.RefreshDependents(table);
        }
    }

    // Returns a new formula with all variables except a_variables replaced by constants
    public Formula Isolate(List<string> a_variables, StatsTable table)
    {
        // The private constructor skips parsing, and the copy gets its own isolated tree. Simplify
        // then folds every subtree that no longer reads a stat; for example, keeping only speed,
        // base*2+speed becomes a constant plus the speed stat.
        Formula newFormula = new Formula();
        newFormula.m_root = (m_root == null) ? null : m_root.Isolate(a_variables, table);
        newFormula.Valid = newFormula.m_root != null;
        newFormula.Simplify();
        return newFormula;
    }

    public bool DependsOn(List<string> a_variables)
    {
        return (m_root != null) ? m_root.DependsOn(a_variables) : false;
    }

    public void Simplify()
    {
        if( m_root != null )
        {
            m_root = m_root.Simplify();
        }
    }

    // Makes Node

    private FormulaNode MakeNode(long value)
    {
        return new NumNode<long>(value);
    }

    private FormulaNode MakeNode(double value)
    {
        return new NumNode<double>(value);
    }

    private FormulaNode MakeNode(Stat stat)
    {
        // Picks StatNode<T> from the stat's runtime generic type; only these four value types are
        // accepted.
        if (stat is Stat<BigFloat>)
            return new StatNode<BigFloat>(stat as Stat<BigFloat>);
        if (stat is Stat<BigInteger>)
            return new StatNode<BigInteger>(stat as Stat<BigInteger>);
        if (stat is Stat<double>)
            return new StatNode<double>(stat as Stat<double>);
        if (stat is Stat<long>)
            return new StatNode<long>(stat as Stat<long>);

        // Any other stat type makes the parse fail, because ParseFormula catches this exception.
        throw new InvalidFormulaException("Invalid stat type: " + stat.GetType());
    }

    private FormulaNode MakeNode(string s)
    {
        // Tries long first, so integral text becomes a long constant. Text containing a '.', or
        // too large for a long such as 99999999999999999999, falls back to double.
        long longVal = 0;
        if( long.TryParse(s, out longVal) )
        {
            return MakeNode(longVal);
        }

        double doubleVal = 0;
        // Parses with the invariant number format, whose '.' is the separator IsNumber lets through.
        if( double.TryParse( s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleVal ) )
        {
            return MakeNode(doubleVal);
        }

        throw new InvalidFormulaException("Invalid number: " + s);
    }

    private FormulaNode MakeNode(string s, StatsTable table)
    {
        // A null lookup result is treated as an unknown name and fails the parse.
        Stat stat = table.TryGetStat(s);
        if( stat != null )
        {
            return MakeNode(stat);
        }
        throw new InvalidFormulaException("Invalid stat: " + s);
    }

    private FormulaNode MakeNode(StatMath.Operator op, FormulaNode lhs, FormulaNode rhs, 
        BigInteger.RoundingModeType round, System.Type resultType, long roundToValue)
    {
        // Min and max of two operands of the same type keep that type, ignoring resultType and the
        // precision check below. For example, two long stats give OpNode<long> even when
        // resultType is BigInteger.
        if( (op == StatMath.Operator.Minimum || op == StatMath.Operator.Maximum) && lhs.m_type  == rhs.m_type)
        {
            if (lhs.m_type == BigFloat.BigFloatType)
                return new OpNode<BigFloat>(op, lhs, rhs, round, roundToValue);
            if (lhs.m_type == BigInteger.BigIntegerType)
                return new OpNode<BigInteger>(op, lhs, rhs, round, roundToValue);
            if (lhs.m_type == BasicTypes.DoubleType)
                return new OpNode<double>(op, lhs, rhs, round, roundToValue);
            if (lhs.m_type == BasicTypes.LongType)
                return new OpNode<long>(op, lhs, rhs, round, roundToValue);
            // This is a plain ArgumentException, not an InvalidFormulaException, so ParseFormula's
            // catch does not stop it.
            throw new ArgumentException("Invalid type: " + lhs.m_type);
        }
        // For big result types, division or any floating operand makes the operation BigFloat,
        // while two integral operands give BigInteger. For example, 7/2 with a BigInteger result
        // is built as a BigFloat operation.
        if( resultType == BigFloat.BigFloatType || resultType == BigInteger.BigIntegerType)
        {
            if( op == StatMath.Operator.Division || 
                lhs.m_type == BigFloat.BigFloatType || lhs.m_type == BasicTypes.DoubleType ||
                rhs.m_type == BigFloat.BigFloatType || rhs.m_type == BasicTypes.DoubleType)
            {
                return new OpNode<BigFloat>(op, lhs, rhs, round, roundToValue);
            }
            else
            {
                return new OpNode<BigInteger>(op, lhs, rhs, round, roundToValue);
            }
        }
        else
        {
            // For every other resultType a big operand cannot be narrowed, so the parse fails.
            if( lhs.m_type == BigFloat.BigFloatType ||
                lhs.m_type == BigInteger.BigIntegerType ||
                rhs.m_type == BigFloat.BigFloatType ||
                rhs.m_type == typeof(BigInteger) )
            {
                throw new InvalidFormulaException("Precision loss: " + resultType + " is smaller than operands: " 
                    + lhs.m_type + "," + rhs.m_type);
            }

            // Division or a double operand gives a double operation, and two long operands give
            // long. Here the node type follows only the operator and operands, so 2+3 is a long
            // operation even when resultType is double.
            if( op == StatMath.Operator.Division || lhs.m_type == BasicTypes.DoubleType ||
                rhs.m_type == BasicTypes.DoubleType )
            {
                return new OpNode<double>(op, lhs, rhs, round, roundToValue);
            }
            else
            {
                return new OpNode<long>(op, lhs, rhs, round, roundToValue);
            }
        }
    }

    // String Parsing

    private bool IsNumber(char c)
    {
        // '.' counts as a number character, so a decimal scans as one token. Text like 1.2.3 is
        // only rejected later, by MakeNode.
        return char.IsDigit(c) || c == '.';
    }

    private bool IsIdentifier(char c)
    {
        // Must be numeric or letter
        return char.IsLetter(c) || char.IsDigit(c) || c == '_';
    }

    /// <summary>
    /// The characters allowed outside numbers and names. Anything else, including tabs or commas,
    /// fails the parse with "Invalid character", since only spaces are stripped beforehand.
    /// </summary>
    private bool IsSymbol(char c)
    {
        switch( c )
        {
            case '(':
            case ')':
            case '*':
            case '+':
            case '-':
            case '/':
            case '<':
            case '>':
            case '^':
                return true;

            default:
                return false;
        }
    }

    // Returns null if parse fails or is ambiguous
    private FormulaNode ParseFormula(string formula, System.Type resultType, 
        BigInteger.RoundingModeType round, long roundToValue, StatsTable table)
    {
        FormulaNode node = null;
        if( string.IsNullOrEmpty(formula) )
        {
            return node;
        }

        // Remove whitespace
        formula = formula.Replace(" ", string.Empty);

        // An InvalidFormulaException from any pass ends the whole attempt with null, and the later
        // passes are not tried.
        try
        {
            // Passes run from the loosest-binding family to the tightest, and the first pass that
            // finds a split operator builds the node. So in a*b+c the '+' pass splits first and
            // the product becomes its left child.
            node = TryParseExpression(formula, resultType, round, roundToValue, table, '+', '-');
            if( node != null )
            {
                return node;
            }

            node = TryParseExpression(formula, resultType, round, roundToValue, table, '*', '/');
            if( node != null )
            {
                return node;
            }

            node = TryParseExpression(formula, resultType, round, roundToValue, table, '^');
            if (node != null)
            {
                return node;
            }

            node = TryParseExpression(formula, resultType, round, roundToValue, table, '<', '>');
            if (node != null)
            {
                return node;
            }

            // No operator family matched, so the text must be a single number, a single stat name,
            // or a signed operand that TryParseExpression rewrites with a leading zero.
            node = TryParseExpression(formula, resultType, round, roundToValue, table);
            if( node != null )
            {
                return node;
            }
        }
        catch( InvalidFormulaException )
        {
            // Failed to parse, return null
        }

        return node;
    }

    // Returns the index of the last number character
    private int ParseNumber(string expression, int pos)
    {
        // Stops at the first non-number character; the caller's loop increment then lands on that
        // character.
        while( pos < expression.Length && IsNumber(expression[pos]) )
        {
            ++pos;
        }

        // Back up one to get working index
        return pos - 1;
    }

    // Returns the index of the last identifier character
    private int ParseStat(string expression, int pos)
    {
        // Digits are allowed after the first character, so level2 is one name. This is only
        // reached from a letter or underscore, because numbers are tested first.
        while( pos < expression.Length && IsIdentifier(expression[pos]))
        {
            ++pos;
        }

        // Back up one to get working index
        return pos - 1;
    }

    private StatMath.Operator ParseOperator(char symbol)
    {
        switch( symbol )
        {
            case '+': return StatMath.Operator.Addition;
            case '-': return StatMath.Operator.Subtraction;
            case '*': return StatMath.Operator.Multiplication;
            case '/': return StatMath.Operator.Division;
            case '^': return StatMath.Operator.Exponentiation;
            case '<': return StatMath.Operator.Minimum;
            case '>': return StatMath.Operator.Maximum;
            default: throw new InvalidFormulaException("Invalid symbol: " + symbol);
        }
    }

    /// <summary>
    /// Expects pos at an opening parenthesis and returns the index of its matching close, counting
    /// nested pairs; for (a*(b+c))+d from 0 it returns 8. Reaching the end while still unbalanced
    /// fails the parse.
    /// </summary>
    private int SkipParen(string expression, int pos)
    {
        int opens = 0;
        while( pos < expression.Length )
        {
            if( expression[pos] == '(' )
            {
                ++opens;
            }
            else if( expression[pos] == ')' )
            {
                if( --opens == 0 )
                {
                    return pos;
                }
            }
            ++pos;
        }

        throw new InvalidFormulaException(expression);
    }

    private FormulaNode TryParseExpression(string expression, System.Type resultType,
        BigInteger.RoundingModeType round, long roundToValue, StatsTable table, params char[] operators)
    {
        // Index of the chosen split operator, or -1 when none of the requested operators appears
        // outside parentheses.
        int split = -1;
        for( int i = 0; i < expression.Length; ++i )
        {
            if( expression[i] == '(' )
            {
                int start = i;
                // Jumps to the matching ')', so operators inside parentheses are never split
                // points at this level.
                i = SkipParen(expression, i);

                // Only a group spanning the whole text is unwrapped, and the recursion keeps the
                // same operator set. In (a)+(b) the first group ends early, so scanning continues.
                if( start == 0 && (i + 1) == expression.Length)
                {
                    // Expression is enclosed, strip parens
                    return TryParseExpression(expression.Substring(1, expression.Length - 2),
                        resultType, round, roundToValue, table, operators);
                }
            }
            else if( Array.IndexOf(operators, expression[i]) >= 0 )
            {
                // The last matching operator is the split point, so "a-b-c" is (a - b) - c; only
                // '^' splits at the first, so "a^b^c" is a ^ (b ^ c).
                bool leftEmpty = i == 0;
                // An operator at the very start, or right after another operator or '(', has no
                // left operand.
                if( !leftEmpty )
                {
                    switch( expression[i-1] )
                    {
                        case '(':
                        case '*':
                        case '+':
                        case '-':
                        case '/':
                        case '<':
                        case '>':
                        case '^':
                            leftEmpty = true;
                            break;
                    }
                }

                // Such an operator may only be a unary + or -, and it is passed over here. In 2*-3
                // the '*' pass splits, and -3 is later reparsed as 0-3 by the operator-less pass.
                if( leftEmpty )
                {
                    // Might be sign operator
                    if( expression[i] != '-' && expression[i] != '+' )
                    {
                        throw new InvalidFormulaException(expression);
                    }
                }
                else
                {
                    split = i;
                    if( expression[i] == '^' )
                    {
                        break;
                    }
                }
            }
            else if( IsNumber(expression[i]) )
            {
                var start = i;
                i = ParseNumber(expression, i);

                // In a pass with operators a number is just skipped. Only the operator-less pass
                // turns it into a node, and then it must be the whole text, so 2x fails with
                // "Missing operator".
                if( operators.Length == 0 )
                {
                    // Only applicable for singles
                    if( (i + 1) != expression.Length )
                    {
                        throw new InvalidFormulaException("Missing operator");
                    }
                    return MakeNode(expression.Substring(start, i - start + 1));
                }
            }
            else if( IsIdentifier(expression[i]) )
            {
                var start = i;
                i = ParseStat(expression, i);

                if( operators.Length == 0 )
                {
                    // Only applicable for singles
                    if( (i + 1) != expression.Length )
                    {
                        throw new InvalidFormulaException("Missing operator");
                    }
                    // The same rule applies to a stat name, which is looked up in table.
                    return MakeNode(expression.Substring(start, i - start + 1), table);
                }
            }
            else
            {
                // Check if this needs a zero at the front
                if( operators.Length == 0 && (expression[i] == '-' || expression[i] == '+') )
                {
                    // In the operator-less pass a leading sign becomes an operation on zero; for
                    // example, -5 is reparsed as 0-5. In passes with operators, signs and symbols
                    // of other families are simply passed over.
                    return TryParseExpression(expression.Insert(i, "0"), resultType, round,
                        roundToValue, table, '-', '+');
                }
                if( !IsSymbol(expression[i]))
                {
                    throw new InvalidFormulaException("Invalid character");
                }
            }
        }
        if( split >= 0 )
        {
            // Binary expression
            FormulaNode lhs = ParseFormula(expression.Substring(0, split), resultType, round, roundToValue, table);
            // ParseFormula returns null on failure, so an unparsable side is turned back into an
            // exception that fails this level too. For example, a+ splits with an empty right
            // side.
            if( lhs == null )
            {
                throw new InvalidFormulaException("Missing left operand");
            }

            FormulaNode rhs = ParseFormula(expression.Substring(split + 1), resultType, round, roundToValue, table);
            if( rhs == null )
            {
                throw new InvalidFormulaException("Missing right operand");
            }

            var op = ParseOperator(expression[split]);
            return MakeNode(op, lhs, rhs, round, resultType, roundToValue);
        }
        // No split operator was found outside parentheses, so ParseFormula moves on to the next,
        // tighter-binding family.
        return null;
    }
};

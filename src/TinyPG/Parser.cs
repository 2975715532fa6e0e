/*
 * Builds a tree of ParseNode objects from scanned input by recursive descent, then walks that tree
 * to produce output text through a Grammar passed as the first evaluation parameter. Parser.Parse
 * initializes the scanner and calls ParseStart, which calls ParseTop at least once and again while
 * the next token can begin a Top. Each rule method adds a node under its parent, scans its
 * terminals, records problems in the tree's error list rather than throwing, and widens the
 * parent's token range. Evaluation enters through Eval, which switches on the node's token type;
 * evaluators read children through GetValue and share state in the Grammar's ParseData (current
 * index, format flags, width, precision, option data), so values set by one evaluator are read by
 * the children it evaluates next.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using L10N;

namespace TinyPG
{
    #region Parse Tree Node
    /// <summary>
    /// Each node carries a Token whose Type selects the evaluator in Eval. Rule nodes hold the
    /// rule's name as Text and terminal nodes hold the token's ToString(), as the parser sets them.
    /// Children are made with CreateNode, which links Parent but leaves adding to Nodes to the
    /// caller.
    /// </summary>
    [Serializable]
    public class ParseNode
    {
        /// <summary>
        /// Label of the node: a rule name such as "OptionBlock" for rule nodes, or the token's
        /// string form for terminals.
        /// </summary>
        protected string text;
        /// <summary>
        /// Children in the order the parser added them; GetValue counts matches in this order, so
        /// the order of Nodes.Add calls decides which child index 0, 1, ... refers to.
        /// </summary>
        protected List<ParseNode> nodes;    // set of child nodes that are created in the parser
        public ParseNode Parent;            // parent node in the tree, this is null for root
        public Token Token;                 // the token associated with this node. 

        /// <summary>
        /// The constructor is protected, so outside code makes child nodes through CreateNode on an
        /// existing node.
        /// </summary>
        protected ParseNode(Token token, string text)
        {
            Token = token;
            this.text = text; 
            nodes = new List<ParseNode>();
        }
        
        public List<ParseNode> Nodes
        {
            get { return nodes; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Creates a child linked to this node as Parent but does not add it to Nodes; every parser
        /// rule follows it with an explicit Nodes.Add. Being virtual, a subclass can return its own
        /// node type here.
        /// </summary>
        public virtual ParseNode CreateNode(Token token, string text)
        {
            ParseNode n = new ParseNode(token, text);
            n.Parent = this;
            return n;
        }
        
        /// <summary>
        /// Passes a copy of index to the ref overload, so the caller's counter is left unchanged;
        /// EvalStart and EvalOptionBlock rely on this when they advance their own index with
        /// ++index.
        /// </summary>
        protected object GetValue(ParseTree tree, TokenType type, int index, params object[] paramlist)
        {
            return GetValue(tree, type, ref index, paramlist);
        }

        /// <summary>
        /// Finds the child of the given type at a zero-based position among children of that type
        /// only and returns its evaluated value. For children [Top, Top, EOF] with type Top and
        /// index 1, the first Top takes index to 0, the second to -1, so the second Top is
        /// evaluated. Returns null for a negative index, too few matches, or a child that itself
        /// evaluates to null; callers cannot tell these apart.
        /// </summary>
        protected object GetValue(ParseTree tree, TokenType type, ref int index, params object[] paramlist)
        {
            object result = null;
            if (index < 0) return result;

            foreach (ParseNode node in nodes)
            {
                if (node.Token.Type == type)
                {
                    // Counting down makes the loop stop on the (index+1)-th match; through the ref
                    // parameter the caller's variable ends below zero when a match was found.
                    index--;
                    if (index < 0)
                    {
                        result = node.Eval(tree, paramlist);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rule node types go to their Eval methods; every other type is a terminal and yields its
        /// raw Token.Text, which is how evaluators read INDEX, FORMAT, PARAMETER and similar
        /// tokens. Subclasses change behaviour by overriding the Eval methods, since this
        /// dispatcher is not virtual.
        /// </summary>
        internal object Eval(ParseTree tree, params object[] paramlist)
        {
            object value = null;
            switch (Token.Type)
            {
                case TokenType.Start: value = EvalStart(tree, paramlist); break;
                case TokenType.Top: value = EvalTop(tree, paramlist); break;
                case TokenType.Index: value = EvalIndex(tree, paramlist); break;
                case TokenType.OptionBlock: value = EvalOptionBlock(tree, paramlist); break;
                case TokenType.Option: value = EvalOption(tree, paramlist); break;
                case TokenType.ParamBlock: value = EvalParamBlock(tree, paramlist); break;
                case TokenType.FormatNumber: value = EvalFormatNumber(tree, paramlist); break;
                case TokenType.EscapeTags: value = EvalEscapeTags(tree, paramlist); break;
                case TokenType.BasicText: value = EvalBasicText(tree, paramlist); break;
                case TokenType.TagsAsText: value = EvalTagsAsText(tree, paramlist); break;

                default:
                    value = Token.Text; 
                    break;
            }
            return value;
        }

        /// <summary>
        /// Expects paramlist[0] to be the Grammar; the as-cast gives null for anything else and the
        /// ParseData access below would then throw. The result is written into ParseData, and the
        /// method itself returns null.
        /// </summary>
        protected virtual object EvalStart(ParseTree tree,params  object[] paramlist)
        {
            const int p = 0;
            Grammar t = paramlist[p] as Grammar;
            // Start : Top+
            int index = 0;
            object value = GetValue(tree, TokenType.Top, index, paramlist);
            
            // Stops at the first Top child whose value is null, whether no Top children remain or
            // one evaluated to null; any Top after that point is not appended.
            while (value != null)
            {
                t.ParseData.AppendString(Convert.ToString(value));
                value = GetValue(tree, TokenType.Top, ++index, paramlist);
            }
                 
            // Called once, after every Top value has been appended, so assembly sees the whole
            // sequence.
            t.ParseData.AssembleFinalString();
            return null;
        }

        /// <summary>
        /// A Top node gets exactly one rule child from ParseTop, so in the array below at most one
        /// GetValue finds a match and the rest return null. All seven calls run in the initializer
        /// before the loop. EscapeTags and TagsAsText both return TAGS text, so those two branches
        /// give the same output.
        /// </summary>
        protected virtual object EvalTop(ParseTree tree, params object[] paramlist)
        {
            object value = null;

            object[] evals = {
                GetValue(tree, TokenType.Index, 0, paramlist),
                GetValue(tree, TokenType.OptionBlock, 0, paramlist),
                GetValue(tree, TokenType.FormatNumber, 0, paramlist),
                GetValue(tree, TokenType.ParamBlock, 0, paramlist),
                GetValue(tree, TokenType.EscapeTags, 0, paramlist),
                GetValue(tree, TokenType.TagsAsText, 0, paramlist),
                GetValue(tree, TokenType.BasicText, 0, paramlist)
            };

            // The first non-null entry wins; if ParseTop recorded an error and added no child, all
            // are null and the null returned here ends EvalStart's loop.
            foreach (object obj in evals)
                if (obj != null)
                    return obj;

            return value;
        }

        /// <summary>
        /// Sets ParseData.CurrentIndex from the INDEX token before evaluating the child, so the
        /// number is in effect while that child runs, and resets it afterwards.
        /// </summary>
        protected virtual object EvalIndex(ParseTree tree, params object[] paramlist)
        {
            const int p = 0;
            Grammar t = paramlist[p] as Grammar;
            string s = Convert.ToString(GetValue(tree, TokenType.INDEX, 0, paramlist));
            // Trim removes '#' and ':' only from both ends, so text "#2:" becomes "2" and sets
            // CurrentIndex to 2. Convert.ToInt32 throws FormatException if what remains is not an
            // integer.
            t.ParseData.CurrentIndex = Convert.ToInt32(s.Trim("#:".ToCharArray()));
            object result = null;
            
            // These evaluations run here, after CurrentIndex is set; ParseIndex allows only these
            // three kinds of child.
            object[] evals = {
                GetValue(tree, TokenType.OptionBlock, 0, paramlist),
                GetValue(tree, TokenType.FormatNumber, 0, paramlist),
                GetValue(tree, TokenType.ParamBlock, 0, paramlist)
            };

            foreach (object obj in evals)
                if (obj != null)
                {
                    result = obj;
                    break;
                }

            // Resets to 1 rather than 0, so any construct evaluated later without an index sees 1.
            t.ParseData.CurrentIndex = 1;
            return result;
        }

        /// <summary>
        /// Collects one OptionData for the block head and one per Option child, registers the list
        /// with ParseData, and returns a "$n$" marker built from AddOptionData's return value
        /// instead of any option's text.
        /// </summary>
        protected virtual object EvalOptionBlock(ParseTree tree, params object[] paramlist)
        {
            const int p = 0;
            Grammar parser = paramlist[p] as Grammar;

            List<OptionData> options = new List<OptionData>();

            // Trim removes '{' from both ends of the block-start token only; no other characters
            // are stripped.
            string optiontext = Convert.ToString(GetValue(tree, TokenType.OPTION_BLOCK_START, 0, paramlist)).Trim(new char[]{'{'});
            // The option text goes through SubParse before it is stored, the same step EvalOption
            // and EvalParamBlock apply.
            optiontext = parser.SubParse(optiontext);

            string paramblock = string.Empty;
            object paramvalue = GetValue(tree, TokenType.OPTION_PARAM_BLOCK, 0, paramlist);
            if (paramvalue != null)
            {
                paramblock = Convert.ToString(paramvalue).Trim("[]".ToCharArray());
            }
            
            OptionData option = new OptionData(optiontext,paramblock.Trim());            
            options.Add(option);

            // Option children are read in tree order, which is the order ParseOptionBlock met the
            // separators, so list position matches source order.
            int index = 0;
            object value =  GetValue(tree, TokenType.Option, index, paramlist);
            
            while (value != null)
            {
                options.Add(value as OptionData);
                value = GetValue(tree, TokenType.Option, ++index, paramlist);
            }

            int len = parser.ParseData.AddOptionData(options);
            // The returned number is wrapped in dollar signs, for example 3 gives "$3$".
            string text = "$" + Convert.ToString(len) + "$";

            return text;
        }

        /// <summary>
        /// Returns an OptionData, not text; EvalOptionBlock is the caller that adds it to its list,
        /// and the parameter block is handled exactly as for the block head.
        /// </summary>
        protected virtual object EvalOption(ParseTree tree, params object[] paramlist)
        {
            const int p = 0;
            Grammar parser = paramlist[p] as Grammar;
            
            string optiontext = Convert.ToString(GetValue(tree, TokenType.OPTION_SET, 0, paramlist));
            optiontext = parser.SubParse(optiontext);

            string paramblock = string.Empty;
            object paramvalue = GetValue(tree, TokenType.OPTION_PARAM_BLOCK, 0, paramlist);
            if (paramvalue != null)
            {
                paramblock = Convert.ToString(paramvalue).Trim("[]".ToCharArray());
            }

            OptionData option = new OptionData(optiontext, paramblock.Trim());
            return option;
        }

        /// <summary>
        /// Resolves a PARAMETER token to text using ParseData. The '$' characters are trimmed from
        /// both ends, so "$count$" looks up "count".
        /// </summary>
        protected virtual object EvalParamBlock(ParseTree tree, params object[] paramlist)
        {
            const int p = 0;
            Grammar parser = paramlist[p] as Grammar;
            
            string paramname = Convert.ToString(GetValue(tree, TokenType.PARAMETER, 0, paramlist)).Trim(new char[]{'$'});
            
            // Falls back to the bare name, both when no parameter is found and when the parameter
            // has a null Value.
            string value = paramname; // show the paramname if the parameter value can't be found
            Parameter param = parser.ParseData.GetParameter(paramname);
            if(param != null)
            {
                // The parameter's options are registered even when its Value is null, so they are
                // recorded regardless of what text is returned.
                if(param.HasOptions)
                {
                    parser.ParseData.AddParameterOptions(param.Options);
                }

                if(param.Value != null)
                {
                    // Uses whatever flags, width and precision are current; inside a FormatNumber
                    // they were set just before this ran, and elsewhere they are whatever
                    // ClearFormat left. The formatted text then goes through SubParse.
                    value = param.Value.Format(parser.ParseData.FormatFlags, parser.ParseData.FormatWidth, parser.ParseData.FormatPrecision);
                    value = parser.SubParse(value);
                }
            }

            return value;
        }

        /// <summary>
        /// Parses the FORMAT token into ParseData's format fields, evaluates the following
        /// ParamBlock with them in effect, then clears them so they do not carry over to later
        /// parameters.
        /// </summary>
        protected virtual object EvalFormatNumber(ParseTree tree, params object[] paramlist)
        {
            const int p = 0;
            Grammar t = paramlist[p] as Grammar;
            // FormatNumber : FORMAT ParamBlock
            string formatstring = Convert.ToString(GetValue(tree, TokenType.FORMAT, 0, paramlist));
            
            // Pattern: '%', one or more flag characters from - + 0 t a z, optional width digits,
            // optional '.' with precision digits. Because 0 is a flag character and the match is
            // greedy, "%08" gives flags "0" and width "8", and "%-5.2" gives flags "-", width "5",
            // precision ".2".
            Match match = Regex.Match(formatstring, @"%([-+0taz]+)([0-9]*)?(\.[0-9]*)?");
            
            // When there is no match, Groups[1].Value is empty, so the flags become empty.
            t.ParseData.FormatFlags = match.Groups[1].Value;
                        
            // Width and precision are assigned only when their digits are present; otherwise the
            // existing ParseData values stay in place.
            if(match.Groups.Count >= 3)
            {
                string width = match.Groups[2].Value;
                if (!string.IsNullOrEmpty(width))
                {
                    t.ParseData.FormatWidth = Convert.ToInt32(width);
                }
            }
            if (match.Groups.Count >= 4)
            {
                // Trim('.') drops the dot, so ".2" gives precision 2 and a bare "." gives empty
                // text, leaving the precision unchanged.
                string precision = match.Groups[3].Value.Trim('.');
                if (!string.IsNullOrEmpty(precision))
                {
                    t.ParseData.FormatPrecision = Convert.ToInt32(precision);
                }
            }

            // Evaluated after the format fields are set, which is the order EvalParamBlock's
            // Format call depends on.
            object value = GetValue(tree, TokenType.ParamBlock, 0, paramlist);
            
            // clear the format after the first parameter has been parsed: %2i
            t.ParseData.ClearFormat();
            return value;
        }

        /// <summary>
        /// Returns only the TAGS child's text; the ESCAPE token's text does not appear in the
        /// output.
        /// </summary>
        protected virtual object EvalEscapeTags(ParseTree tree, params object[] paramlist)
        {
            return GetValue(tree, TokenType.TAGS, 0, paramlist);
        }

        /// <summary>
        /// Returns the raw NOT_TAGS text unchanged.
        /// </summary>
        protected virtual object EvalBasicText(ParseTree tree, params object[] paramlist)
        {
            return GetValue(tree, TokenType.NOT_TAGS, 0, paramlist);
        }

        /// <summary>
        /// Same result as EvalEscapeTags: the TAGS token's text is returned as it stands.
        /// </summary>
        protected virtual object EvalTagsAsText(ParseTree tree, params object[] paramlist)
        {
            return GetValue(tree, TokenType.TAGS, 0, paramlist);
        }
    }
    #endregion

    #region Parser
    /// <summary>
    /// One private method per grammar rule. LookAhead picks a branch and Scan consumes the expected
    /// token. A mismatch is recorded in tree.Errors, code 0x1001 where a specific token was
    /// expected and 0x0002 where no branch matched, and the rule returns early where it scanned a
    /// wrong token.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Scanner and tree are fields shared by every rule method during one Parse call, so an
        /// instance parses one input at a time.
        /// </summary>
        private Scanner scanner;
        /// <summary>
        /// Set by Parse before ParseStart runs; the rule methods add their errors to this tree.
        /// </summary>
        private ParseTree tree;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="scanner">The scanner.</param>
        public Parser(Scanner scanner)
        {
            this.scanner = scanner;
        }

        /// <summary>
        /// Parses the input string and generates a parse tree.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <returns>Returns a parse tree</returns>
        public ParseTree Parse(string input)
        {
            // Uses an empty file name and a fresh tree; the three-argument overload does the work.
            return this.Parse(input, string.Empty, new ParseTree());
        }

        /// <summary>
        /// Parses the input string and generates a parse tree.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Returns a parse tree</returns>
        public ParseTree Parse(string input, string fileName)
        {
            return this.Parse(input, fileName, new ParseTree());
        }

        /// <summary>
        /// Parses the input string and generates a parse tree.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tree">The tree.</param>
        /// <returns>Returns a parse tree</returns>
        public ParseTree Parse(string input, string fileName, ParseTree tree)
        {
            // Order matters: the scanner must be initialized and the tree field assigned before
            // ParseStart, because the rule methods scan and report errors through them.
            scanner.Init(input, fileName);
            this.tree = tree;
            ParseStart(tree);
            // Skipped tokens are copied after parsing, when the scanner has gone through the
            // input.
            tree.Skipped = scanner.Skipped; // get the tokens that have been skipped by the scanner
            return tree;
        }

        // Start : Top+ EOF
        private void ParseStart(ParseNode parent)
        {
            // The do-while calls ParseTop at least once, even if the first token cannot begin a
            // Top; in that case ParseTop records a 0x0002 error and the loop ends. After the loop,
            // EOF is required.
            Token tok;
            // The rule node's token has the rule type, which is what Eval switches on later;
            // UpdateRange widens it as tokens are consumed below.
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.Start), "Start");
            parent.Nodes.Add(node);

            do
            {
                ParseTop(node);
                tok = scanner.LookAhead(TokenType.INDEX, TokenType.OPTION_BLOCK_START, TokenType.FORMAT, TokenType.PARAMETER, TokenType.ESCAPE, TokenType.TAGS, TokenType.NOT_TAGS);
            }
            while (tok.Type == TokenType.INDEX || tok.Type == TokenType.OPTION_BLOCK_START || tok.Type == TokenType.FORMAT || tok.Type == TokenType.PARAMETER || tok.Type == TokenType.ESCAPE || tok.Type == TokenType.TAGS || tok.Type == TokenType.NOT_TAGS);

            // Whatever token comes is added as a child; if it is not EOF an error is recorded and
            // the parent's range is not updated.
            tok = scanner.Scan(TokenType.EOF);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.EOF)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.EOF.ToString(), 0x1001, tok));
            }
            else
            {
                // all good, roll up the range of this node to the parent node
                parent.Token.UpdateRange(node.Token);
            }
        }

        /// <summary>
        /// Adds one Top node and picks its only child rule from a single lookahead among the same
        /// seven token types ParseStart checks. Unlike the other rules, it rolls its range into the
        /// parent even after an error.
        /// </summary>
        private void ParseTop(ParseNode parent)
        {
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.Top), "Top");
            parent.Nodes.Add(node);
            tok = scanner.LookAhead(TokenType.INDEX, TokenType.OPTION_BLOCK_START, TokenType.FORMAT, TokenType.PARAMETER, TokenType.ESCAPE, TokenType.TAGS, TokenType.NOT_TAGS);
            
            switch (tok.Type)
            {
                case TokenType.INDEX:
                    ParseIndex(node);
                    break;

                case TokenType.OPTION_BLOCK_START:
                    ParseOptionBlock(node);
                    break;

                case TokenType.FORMAT:
                    ParseFormatNumber(node);
                    break;

                case TokenType.PARAMETER:
                    ParseParamBlock(node);
                    break;

                case TokenType.ESCAPE:
                    ParseEscapeTags(node);
                    break;

                case TokenType.TAGS:
                    ParseTagsAsText(node);
                    break;

                case TokenType.NOT_TAGS:
                    ParseBasicText(node);
                    break;

                // Nothing is scanned on this branch, so the Top node is left with no child and
                // EvalTop returns null for it.
                default:
                    tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found.", 0x0002, tok));
                    break;
            }                   
            
            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// INDEX followed by exactly one option block, format or parameter, the same three children
        /// EvalIndex looks for; text or tags may not follow an index.
        /// </summary>
        private void ParseIndex(ParseNode parent)
        {
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.Index), "Index");
            parent.Nodes.Add(node);

            // On a mismatch the method returns before the roll-up, so the parent's range does not
            // include this node, though the node stays in the tree.
            tok = scanner.Scan(TokenType.INDEX);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.INDEX)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.INDEX.ToString(), 0x1001, tok));
                return;
            }
            
            tok = scanner.LookAhead(TokenType.OPTION_BLOCK_START, TokenType.FORMAT, TokenType.PARAMETER);
            switch (tok.Type)
            {
                case TokenType.OPTION_BLOCK_START:
                    ParseOptionBlock(node);
                    break;
                case TokenType.FORMAT:
                    ParseFormatNumber(node);
                    break;
                case TokenType.PARAMETER:
                    ParseParamBlock(node);
                    break;
                // No child rule is added here, so EvalIndex finds no value and returns null.
                default:
                     tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found.", 0x0002, tok));
                   break;
            }

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        // OptionBlock : OPTION_BLOCK_START WHITESPACE* OPTION_PARAM_BLOCK? WHITESPACE* ( OPTION_PARAM_SEP WHITESPACE* Option WHITESPACE* )* WHITESPACE* OPTION_BLOCK_END
        private void ParseOptionBlock(ParseNode parent)
        {
            // Each WHITESPACE position is one required Scan, so the input parses only if the
            // scanner returns a WHITESPACE token at every one of these points. Sequence: block
            // start, whitespace, optional parameter block, whitespace, then per separator
            // whitespace, Option, whitespace; finally whitespace and block end.
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.OptionBlock), "OptionBlock");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.OPTION_BLOCK_START);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.OPTION_BLOCK_START)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.OPTION_BLOCK_START.ToString(), 0x1001, tok));
                return;
            }

            tok = scanner.Scan(TokenType.WHITESPACE);
            ParseNode node3 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node3);

            if (tok.Type != TokenType.WHITESPACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.WHITESPACE.ToString(), 0x1001, tok));
                return;
            }

            // The parameter block is scanned only when lookahead sees one, matching the null check
            // in EvalOptionBlock.
            tok = scanner.LookAhead(TokenType.OPTION_PARAM_BLOCK);
            if (tok.Type == TokenType.OPTION_PARAM_BLOCK)
            {
                tok = scanner.Scan(TokenType.OPTION_PARAM_BLOCK);
                ParseNode node4 = node.CreateNode(tok, tok.ToString());
                node.Token.UpdateRange(tok);
                node.Nodes.Add(node4);

                if (tok.Type != TokenType.OPTION_PARAM_BLOCK)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.OPTION_PARAM_BLOCK.ToString(), 0x1001, tok));
                    return;
                }
            }

            tok = scanner.Scan(TokenType.WHITESPACE);
            ParseNode node5 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node5);

            if (tok.Type != TokenType.WHITESPACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.WHITESPACE.ToString(), 0x1001, tok));
                return;
            }
            
            // Each separator adds one Option child; EvalOptionBlock later reads these in order
            // with increasing indexes.
            tok = scanner.LookAhead(TokenType.OPTION_PARAM_SEP);
            while (tok.Type == TokenType.OPTION_PARAM_SEP)
            {

                tok = scanner.Scan(TokenType.OPTION_PARAM_SEP);
                ParseNode node6 = node.CreateNode(tok, tok.ToString());
                node.Token.UpdateRange(tok);
                node.Nodes.Add(node6);

                if (tok.Type != TokenType.OPTION_PARAM_SEP)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.OPTION_PARAM_SEP.ToString(), 0x1001, tok));
                    return;
                }

                tok = scanner.Scan(TokenType.WHITESPACE);
                ParseNode node7 = node.CreateNode(tok, tok.ToString());
                node.Token.UpdateRange(tok);
                node.Nodes.Add(node7);

                if (tok.Type != TokenType.WHITESPACE)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.WHITESPACE.ToString(), 0x1001, tok));
                    return;
                }

                // ParseOption reports its errors into the tree and returns nothing, so this loop
                // goes on to the next whitespace scan even when the option failed.
                ParseOption(node);
                
                tok = scanner.Scan(TokenType.WHITESPACE);
                ParseNode node9 = node.CreateNode(tok, tok.ToString());
                node.Token.UpdateRange(tok);
                node.Nodes.Add(node9);

                if (tok.Type != TokenType.WHITESPACE)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.WHITESPACE.ToString(), 0x1001, tok));
                    return;
                }

                tok = scanner.LookAhead(TokenType.OPTION_PARAM_SEP);
            }

            tok = scanner.Scan(TokenType.WHITESPACE);
            ParseNode node11 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node11);

            if (tok.Type != TokenType.WHITESPACE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.WHITESPACE.ToString(), 0x1001, tok));
                return;
            }

            // Only after the block end is scanned does the node's range roll up into the parent.
            tok = scanner.Scan(TokenType.OPTION_BLOCK_END);
            ParseNode node12 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node12);

            if (tok.Type != TokenType.OPTION_BLOCK_END)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.OPTION_BLOCK_END.ToString(), 0x1001, tok));
                return;
            }

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// OPTION_SET followed by an optional OPTION_PARAM_BLOCK, the two children EvalOption
        /// reads.
        /// </summary>
        private void ParseOption(ParseNode parent)
        {
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.Option), "Option");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.OPTION_SET);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.OPTION_SET)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.OPTION_SET.ToString(), 0x1001, tok));
                return;
            }

            // Lookahead keeps a missing parameter block from being an error; the block is scanned
            // only when present.
            tok = scanner.LookAhead(TokenType.OPTION_PARAM_BLOCK);
            if (tok.Type == TokenType.OPTION_PARAM_BLOCK)
            {
                tok = scanner.Scan(TokenType.OPTION_PARAM_BLOCK);
                ParseNode node3 = node.CreateNode(tok, tok.ToString());
                node.Token.UpdateRange(tok);
                node.Nodes.Add(node3);

                if (tok.Type != TokenType.OPTION_PARAM_BLOCK)
                {
                    tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.OPTION_PARAM_BLOCK.ToString(), 0x1001, tok));
                    return;
                }
            }
            
            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        /// <summary>
        /// A single PARAMETER token, reached from Top, Index and FormatNumber.
        /// </summary>
        private void ParseParamBlock(ParseNode parent)
        {
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.ParamBlock), "ParamBlock");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.PARAMETER);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.PARAMETER)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.PARAMETER.ToString(), 0x1001, tok));
                return;
            }

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        //FormatNumber : FORMAT ParamBlock
        private void ParseFormatNumber(ParseNode parent)
        {
            // FORMAT must be followed directly by a ParamBlock; there is no lookahead, so a
            // different next token becomes a 0x1001 error inside ParseParamBlock.
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.FormatNumber), "FormatNumber");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.FORMAT);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.FORMAT)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.FORMAT.ToString(), 0x1001, tok));
                return;
            }

            // The ParamBlock becomes a child of this node, where EvalFormatNumber looks for it
            // after setting the format fields.
            ParseParamBlock(node);

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        //EscapeTags    : ESCAPE TAGS
        private void ParseEscapeTags(ParseNode parent)
        {
            // ESCAPE followed by TAGS, both required; EvalEscapeTags uses only the TAGS child.
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.EscapeTags), "EscapeTags");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.ESCAPE);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.ESCAPE)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.ESCAPE.ToString(), 0x1001, tok));
                return;
            }

            tok = scanner.Scan(TokenType.TAGS);
            ParseNode node3 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node3);

            if (tok.Type != TokenType.TAGS)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.TAGS.ToString(), 0x1001, tok));
                return;
            }

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        //BasicText     : NOT_TAGS
        private void ParseBasicText(ParseNode parent)
        {
            // A single NOT_TAGS token; its text is the output of EvalBasicText.
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.BasicText), "BasicText");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.NOT_TAGS);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);

            if (tok.Type != TokenType.NOT_TAGS)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.NOT_TAGS.ToString(), 0x1001, tok));
                return;
            }

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }

        //TagsAsText    : TAGS
        private void ParseTagsAsText(ParseNode parent)
        {
            // A single TAGS token without an ESCAPE before it; it evaluates to the same text as
            // the TAGS inside EscapeTags.
            Token tok;
            ParseNode node = parent.CreateNode(scanner.GetToken(TokenType.TagsAsText), "TagsAsText");
            parent.Nodes.Add(node);

            tok = scanner.Scan(TokenType.TAGS);
            ParseNode node2 = node.CreateNode(tok, tok.ToString());
            node.Token.UpdateRange(tok);
            node.Nodes.Add(node2);
            
            if (tok.Type != TokenType.TAGS)
            {
                tree.Errors.Add(new ParseError("Unexpected token '" + tok.Text.Replace("\n", string.Empty) + "' found. Expected " + TokenType.TAGS.ToString(), 0x1001, tok));
                return;
            }

            // all good, roll up the range of this node to the parent node
            parent.Token.UpdateRange(node.Token);
        }
    }
    #endregion
}

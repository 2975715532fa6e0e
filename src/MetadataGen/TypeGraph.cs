/*
 * Orders type templates so that each type comes after the types it depends on. Callers add
 * templates and dependency edges with Add, may call BuildImplicitLinks to add edges from
 * declaring, base, generic-argument and nesting relations, and then call Resolve. Each Node keeps
 * its outgoing Links and incoming ReferencedBy as lists of full-name IDs, and every edge is
 * written to both lists. Resolve peels nodes off a working copy of Nodes in rounds, assigns each
 * template its WriteOrder, and re-sorts every template's NestedTypes by that order.
 */
using System;
using System.Collections.Generic;

namespace MetadataGen
{
    [System.Serializable]
    public class TypeGraph
    {
        /// <summary>
        /// Graph vertex for one template. Links holds the IDs this node depends on, and
        /// ReferencedBy holds the IDs that depend on it.
        /// </summary>
        [System.Serializable]
        public class Node
        {
            /// <summary>
            /// Read live from the template, while the Nodes key is the FullName captured when the
            /// node was created.
            /// </summary>
            public string ID{ get{ return Template.FullName; } }
            public TypeTemplate Template;
            public List<string> Links = new List<string>();
            public List<string> ReferencedBy = new List<string>();

            public override string ToString () { return ID; }
        }

        /// <summary>
        /// Keyed by TypeTemplate.FullName. GetNode is the only method here that inserts, so each
        /// full name maps to exactly one node.
        /// </summary>
        public Dictionary<string, Node> Nodes = new Dictionary<string, Node>();

        public int Count { get{ return Nodes.Count; } }

    	/// <summary>
    	/// Returns null when no node has that full name.
    	/// </summary>
    	public TypeTemplate Find( string a_name )
        {
            Node node = FindNode( a_name );
            return node != null ? node.Template : null;
        }

        /// <summary>
        /// Registers a template with no edges; repeated calls with the same full name reuse the
        /// existing node.
        /// </summary>
        public void Add( TypeTemplate template )
        {
            GetNode( template );
        }

        /// <summary>
        /// Records that from depends on to, so Resolve places to before from.
        /// </summary>
        public void Add( TypeTemplate from, TypeTemplate to )
        {
            // Skips a template that links to itself; different instances with equal full names
            // still share one node, and both calls to GetNode below return it.
            if ( ReferenceEquals( from, to ) )
                return;

            Node nl = GetNode( from );
            Node nr = GetNode( to );

            // Only the forward list is checked for duplicates. An edge in the opposite direction
            // is not checked here, unlike in BuildImplicitLinks.
            if ( !nl.Links.Contains( nr.ID ) )
            {
                nl.Links.Add( nr.ID );
	            nr.ReferencedBy.Add( nl.ID );
            }
        }

        /// <summary>
        /// Each round takes one of three paths. Forward: idle nodes that reach no other idle node
        /// are appended to the front list. Backward: idle nodes that no idle node reaches are
        /// collected for the tail. Otherwise a cycle remains, and one node is forced out. Example:
        /// A links B and B links C gives C, B, A. If X and Y link each other and Z links X, Z goes
        /// to the tail first, then X and Y are split by ResolveConflicted, giving X, Y, Z or Y, X,
        /// Z.
        /// </summary>
        public List<TypeTemplate> Resolve()
        {
            List<TypeTemplate> ordered_types = new List<TypeTemplate>();
            List<TypeTemplate> reversed_types = new List<TypeTemplate>();

            List<Node> active = new List<Node>();

            // A copy, so removing nodes during resolution leaves Nodes intact.
            Dictionary<string, Node> idle = new Dictionary<string, Node>( Nodes );

            while ( idle.Count > 0 )
            {
                // Each helper removes what it selects from idle, so every round shrinks idle and
                // the loop ends.
                if ( GetActiveForwards( active, idle ) )
                {
                    foreach ( Node n in active )
                        ordered_types.Add( n.Template );
                }
                else if ( GetActiveBackwards( active, idle ) )
                {
                    foreach ( Node n in active )
                        reversed_types.Add( n.Template );
                }
                else
                {
                    // Reached only when idle holds at least one node, so this always picks exactly
                    // one node.
                    ResolveConflicted( active, idle );
                    foreach ( Node n in active )
                        ordered_types.Add( n.Template );
                }
                active.Clear();
            }

            // Backward picks were found from the outermost dependents inward, so they are reversed
            // and placed after every forward pick.
            reversed_types.Reverse();
            ordered_types.AddRange( reversed_types );

        //sorting...
            for ( int i=0; i<ordered_types.Count; ++i )
                ordered_types[i].WriteOrder = i;

            // Needs WriteOrder from the loop above. Names with no node in the graph are dropped
            // from NestedTypes, and the rest are listed in write order.
            foreach ( TypeTemplate tt in ordered_types )
            {
                List<TypeTemplate> nested_types = new List<TypeTemplate>();

                foreach ( string name in tt.NestedTypes )
                {
                    Node nested_node = FindNode( name );
                    if ( nested_node != null )
                        nested_types.Add( nested_node.Template );
                }

                tt.NestedTypes.Clear();

                nested_types.Sort( ( left, right ) => left.WriteOrder.CompareTo(right.WriteOrder) );
                foreach ( TypeTemplate nested in nested_types )
                    tt.NestedTypes.Add( nested.FullName );
            }

            return ordered_types;
        }

        /// <summary>
        /// Runs three passes over all nodes. Each pass adds an edge only when IsLinked finds no
        /// edge in either direction, so no 2-cycles or self-edges are added. The third pass depends
        /// on the nesting edges from the second pass.
        /// </summary>
        public void BuildImplicitLinks()
        {
            foreach ( KeyValuePair<string, Node> kvp in Nodes )
            {
                Node left = kvp.Value;
                Node decl = FindNode( left.Template.DeclaringTypeName );
                
                // add link to declaring type
                if ( decl != null && !IsLinked( left, decl ) )
                {
                    left.Links.Add( decl.ID );
                    decl.ReferencedBy.Add( left.ID );
                }

                // Only a base type registered in the graph counts. Both the deriving type and the
                // generic base are linked to each generic argument that is in the graph.
                Node impl_base = FindNode( left.Template.BaseTypeName );

                // if a base type is a generic implenentation...
                // add link from a type to its generic args
                if ( impl_base != null && impl_base.Template.IsGenericImpl )
                {
                    foreach ( GenericArgTemplate arg in impl_base.Template.GenericArguments )
                    {
                        Node gen_node = FindNode(arg.TypeName);

                        if ( gen_node != null )
                        {
                            if ( !IsLinked( left, gen_node ) )
                            {
                                left.Links.Add( gen_node.ID );
                                gen_node.ReferencedBy.Add( left.ID );
                            }

                            if ( !IsLinked( impl_base, gen_node ) )
                            {
                                impl_base.Links.Add( gen_node.ID );
                                gen_node.ReferencedBy.Add( impl_base.ID );
                            }
                        }
                    }
                }

                // if a type has a field/property which is a generic implementation...
                // add link from type to field/property's generic args
                foreach ( MemberTemplate member in left.Template.Members )
                {
                    Node member_node = FindNode( member.TypeName );

                    if ( member_node == null )
                        continue;

                    TypeTemplate member_type = member_node.Template;

                    if ( member_type == null )
                        continue;

                    if ( member_type.IsGenericImpl )
                    {
                        foreach ( GenericArgTemplate arg in member_type.GenericArguments )
                        {
                            // Skips a member such as List<Self> so the type gets no edge to
                            // itself.
                            if ( arg.TypeName == left.ID )
                                continue;

                            Node gen_node = FindNode(arg.TypeName);

                            if ( gen_node == null )
                                continue;

                            // Skips arguments whose declaring-type name contains this type's full
                            // name, which avoids linking a type to its own nested types.
                            if ( gen_node.Template.IsNested && gen_node.Template.DeclaringTypeName.Contains(left.Template.FullName) )
                                continue;

                            if ( gen_node != null && !IsLinked( left, gen_node ) )
                            {
                                left.Links.Add( gen_node.ID );
                                gen_node.ReferencedBy.Add( left.ID );
                            }
                        }
                    }
                }
            }

            // add link to nested types
            foreach ( KeyValuePair<string, Node> kvp in Nodes )
            {
                Node decl = kvp.Value;

                foreach ( string name in decl.Template.NestedTypes )
                {
                    Node nested = FindNode(name);

                    if ( nested == null )
                        continue;

                    if ( !IsLinked( decl, nested ) )
                    {
                        // The edge runs from nested to declarer, so the declaring type is written
                        // first.
                        nested.Links.Add( decl.ID );
                        decl.ReferencedBy.Add( nested.ID );
                    }
                }
            }

            // convert link to nested chain to link to outermost type
            foreach ( KeyValuePair<string, Node> kvp in Nodes )
            {
                Node left = kvp.Value;

                // The bound is fixed at the starting count, so edges appended in this loop are not
                // scanned again.
                for ( int count=left.Links.Count, i=0; i<count; ++i )
                {
                    string link_id = left.Links[i];
                    Node right = FindNode(link_id);

                    if ( right == null )
                        continue;

                    if ( right.Template.IsNested )
                    {
                        Node outermost = right;
                        // Climbs declaring types; if a declarer in the chain is not in the graph
                        // the walk yields null and no edge is added.
                        while ( outermost != null && outermost.Template.IsNested )
                            outermost = FindNode(outermost.Template.DeclaringTypeName);

                        if ( outermost == null )
                            continue;

                        if ( !IsLinked( left, outermost ) )
                        {
                            left.Links.Add( outermost.ID );
                            outermost.ReferencedBy.Add( left.ID );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for the same ID or an edge either way.
        /// </summary>
        bool IsLinked( Node l, Node r)
        {
            return l.ID == r.ID || l.Links.Contains( r.ID ) || r.Links.Contains( l.ID );
        }

        /// <summary>
        /// Selects all idle nodes whose transitive count of idle dependencies is zero. Selection
        /// finishes before removal, so every node in one round is judged against the same idle set.
        /// </summary>
        bool GetActiveForwards( List<Node> active, Dictionary<string, Node> idle )
        {
            foreach ( KeyValuePair<string, Node> kvp in idle )
            {
                int links = CountLinks( kvp.Value, idle );

                if ( links == 0 )
                    active.Add( kvp.Value );
            }

            foreach ( Node n in active )
                idle.Remove( n.ID );

            return active.Count > 0;
        }

        /// <summary>
        /// The mirror of GetActiveForwards: it selects idle nodes that no idle node transitively
        /// references.
        /// </summary>
        bool GetActiveBackwards( List<Node> active, Dictionary<string, Node> idle )
        {
            foreach ( KeyValuePair<string, Node> kvp in idle )
            {
                int refs = CountRefs( kvp.Value, idle );

                if ( refs == 0 )
                    active.Add( kvp.Value );
            }

            foreach ( Node n in active )
                idle.Remove( n.ID );

            return active.Count > 0;
        }

        /// <summary>
        /// Picks the idle node with the fewest reachable idle dependencies. On a tie, a later
        /// candidate replaces the current choice unless it has more direct Links or its ID begins
        /// with the current choice's ID.
        /// </summary>
        void ResolveConflicted( List<Node> active, Dictionary<string, Node> idle )
        {
            int min_links = int.MaxValue;
            Node next = null;

            foreach ( KeyValuePair<string, Node> kvp in idle )
            {
                int links = CountLinks( kvp.Value, idle );

                if ( links > min_links )
                    continue;

                if ( links == min_links )
                {
                    // Safe from null because min_links is below int.MaxValue once next is set.
                    if ( next.Links.Count < kvp.Value.Links.Count )
                        continue;

                    if ( IsNestedIn(next, kvp.Value) )
                        continue;
                }

                min_links = links;
                next = kvp.Value;
            }

            // Moves out to a still-idle declaring type when it has the same count, so a declarer
            // goes before its nested type.
            while ( next.Template.IsNested && idle.ContainsKey(next.Template.DeclaringTypeName) )
            {
                Node decl = idle[next.Template.DeclaringTypeName];

                if ( CountLinks(decl, idle) == min_links )
                    next = decl;
                else
                    break;
            }

            active.Add( next );
            foreach ( Node n in active )
                idle.Remove( n.ID );
        }

        /// <summary>
        /// A plain string prefix test on the IDs.
        /// </summary>
        bool IsNestedIn( Node root, Node child )
        {
            return child.ID.StartsWith( root.ID );
        }

        /// <summary>
        /// Counts the distinct idle nodes reachable through Links, each counted once through the
        /// shared processed map. A node in a cycle counts itself: for X to Y to X this returns 2.
        /// It returns 0 only when no outgoing edge reaches an idle node.
        /// </summary>
        int CountLinks( Node n, Dictionary<string, Node> idle, Dictionary<string, bool> processed = null )
        {
            int count = 0;

            if ( processed == null )
                processed = new Dictionary<string, bool>();

            foreach ( string id in n.Links )
            {
                if ( !processed.ContainsKey( id ) && idle.ContainsKey( id ) )
                {
                    processed.Add( id, true );
                    count += CountLinks( idle[ id ], idle, processed ) + 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Same traversal as CountLinks, but it follows ReferencedBy.
        /// </summary>
        int CountRefs( Node n, Dictionary<string, Node> idle, Dictionary<string, bool> processed = null )
        {
            int count = 0;

            if ( processed == null )
            	processed = new Dictionary<string, bool>();

            foreach ( string id in n.ReferencedBy )
            {
                if ( !processed.ContainsKey( id ) && idle.ContainsKey( id ) )
                {
                    processed.Add( id, true );
                    count += CountRefs( idle[ id ], idle, processed ) + 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Looks up the node by the template's full name, creating and storing one if none exists.
        /// </summary>
        Node GetNode( TypeTemplate template )
        {
            if ( Nodes.ContainsKey( template.FullName ) )
                return Nodes[ template.FullName ];

            Node n = new Node();
            n.Template = template;
            Nodes.Add( template.FullName, n );
            return n;
        }

        Node FindNode( string a_id )
        {
            if ( Nodes.ContainsKey( a_id ) )
                return Nodes[ a_id ];

            return null;
        }
    }
}

/*
 * Keeps a static registry from lowercased command names to reflected methods, and runs those
 * methods from typed text. RegisterCommands scans a type for methods tagged with
 * CSRCommandAttribute and passes each one to RegisterCommand, which stores a Command entry.
 * UnregisterCommands derives the same names and removes them. ProcessCommand splits an input line
 * into tokens, looks up the first token in the shared map, converts the remaining tokens to the
 * method's parameter types, and invokes the method. Every failure comes back as an ERROR
 * CommandResult rather than an exception, and the map has to be filled before input is processed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Platform.Logging;
using Platform.Utility;

namespace Platform.CSR
{
    /// <summary>
    /// Customer Support Representative
    /// </summary>
    public static class CSRCommandProcessor
    {
        /// <summary>
        /// Keys are always lowercase because RegisterCommand and UnregisterCommand lowercase them,
        /// so every lookup must lowercase its input the same way.
        /// </summary>
        private static readonly Dictionary<string, Command> m_commandMap = new Dictionary<string, Command>();
        /// <summary>
        /// Returns the live dictionary, so a caller that edits it directly skips the duplicate and
        /// null checks in RegisterCommand.
        /// </summary>
        public static Dictionary<string, Command> CommandMap
        {
            get { return m_commandMap; }
        }

        /// <summary>
        /// A registered command: the attribute that declared it, the method to call, and the
        /// instance to call it on, which is null for static methods.
        /// </summary>
        public struct Command
        {
            public CSRCommandAttribute  m_attribute;
            public MethodInfo           m_methodInfo;
            public object               m_methodObject;

            public string CommandName
            {
                // Uses the attribute's explicit name when one is set and the method's own name
                // otherwise, in its original casing; the map key for the same command is the
                // lowercased form.
                get { return !string.IsNullOrEmpty( m_attribute.m_command ) ? m_attribute.m_command : m_methodInfo.Name; }
            }

            public override string ToString()
            {
                return string.Format( "Command - Name[{0}] , MethodInfo[{1}] , MethodObject[{2}] , Attribute[{3}]",
                                        CommandName, m_methodInfo, m_methodObject, m_attribute );
            }
        }

        public struct CommandResult
        {
            public enum ReturnType
            {
                SUCCESS,
                WARNING,
                ERROR,
            };
            public ReturnType   m_returnType;
            public string       m_result;

            public override string ToString()
            {
                return string.Format( "CommandResult - Return[{0}] , Result[{1}]", m_returnType, m_result );
            }
        };

        /// <summary>
        /// Builds one text block and logs it under the "CSR" category; a_showUsage picks the short
        /// "[name] description" form over the full Command.ToString dump.
        /// </summary>
        public static void PrintCommands( bool a_showUsage, string a_searchPattern = null )
        {
            string result = string.Empty;
            string searchPattern = string.Empty;

            if (string.IsNullOrEmpty( a_searchPattern ))
            {
                result = string.Format( "Commands : Count - {0}\n", CommandMap.Count );
            }
            else
            {
                result = string.Format( "Search results for {0}:\n", a_searchPattern );
                searchPattern = a_searchPattern.ToLower();
            }

            // For each command entry
            foreach (var entry in CommandMap)
            {
                var command = entry.Value;
                // Matching is a case-insensitive substring test, so the pattern "Spawn" lists a
                // command named "respawnAll".
                if (string.IsNullOrEmpty( searchPattern ) || command.CommandName.ToLower().Contains( searchPattern ))
                {
                    if (a_showUsage)
                    {
                        result += string.Format( "[{0}] {1}\n", command.CommandName, command.m_attribute.m_description );
                    }
                    else
                    {
                        result += string.Format( "{0}\n", command );
                    }
                }
            }

            Platform.Logging.Logger.LogStatus( "CSR", result );
        }

        public static bool RegisterCommands( Type a_type )
        {
            return RegisterCommands( a_type, null );
        }

        public static bool RegisterCommands( object a_object )
        {
            if (a_object == null) { return false; }
            return RegisterCommands( a_object.GetType(), a_object );
        }

        /// <summary>
        /// Returns true only if every tagged method registered; a failure does not stop the loop,
        /// and commands registered before it stay in the map.
        /// </summary>
        public static bool RegisterCommands( Type a_type, object a_object )
        {
            bool retVal = true;

            // Build binding flags
            var bindingFlags =  BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.FlattenHierarchy;
            // A null object searches only static methods and a non-null object searches only
            // instance methods, so registering an instance does not pick up the type's static
            // commands. FlattenHierarchy adds public and protected static methods of base classes.
            if (a_object == null)
            {
                // Static search if the object is null, Instance search otherwise.
                bindingFlags |= BindingFlags.Static;
            }
            else
            {
                bindingFlags |= BindingFlags.Instance;
            }

            // Grab all methods of the type specified.
            var methods = a_type.GetMethods( bindingFlags );

            // Look over all methods available
            foreach (var info in methods)
            {
                // Try to get any attributes
                var attributes = (CSRCommandAttribute[])Attribute.GetCustomAttributes( info, typeof( CSRCommandAttribute ) );

                // Register each attribute found
                foreach (CSRCommandAttribute attribute in attributes)
                {
                    // Gives the same name that Command.CommandName would report, so this key and
                    // the later lookup agree.
                    string methodName = string.IsNullOrEmpty( attribute.m_command ) ? info.Name : attribute.m_command;

                    // Register the command
                    if (!RegisterCommand( methodName, info, a_object, attribute ))
                    {
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        public static bool RegisterCommand( string a_command, MethodInfo a_methodInfo, object a_methodObject, CSRCommandAttribute a_attribute )
        {
            // Because of lowercasing, "Heal" and "heal" collide; the first registration wins and
            // later ones fail with a logged error.
            string command = a_command.ToLower();
            if (CommandMap.ContainsKey( command ))
            {
                // Refuse to replace an existing command
                Platform.Logging.Logger.LogError( "CSR", "Registering for a command[" + command + "] that already exists - " + CommandMap[command] );
                return false;
            }
            if (a_methodInfo == null)
            {
                Platform.Logging.Logger.LogError( "CSR", "MethodInfo is null for command - " + a_command );
                return false;
            }
            // Static methods are allowed a null target; instance methods need one to be invoked
            // later.
            if (!a_methodInfo.IsStatic && a_methodObject == null)
            {
                Platform.Logging.Logger.LogError( "CSR", "Method object is null for command - " + a_command );
                return false;
            }

            CommandMap[command] = new Command()
            {
                m_methodInfo = a_methodInfo,
                m_methodObject = a_methodObject,
                m_attribute = a_attribute,
            };

            return true;
        }

        public static bool UnregisterCommands( Type a_type )
        {
            return UnregisterCommands( a_type, null );
        }

        public static bool UnregisterCommands( object a_object )
        {
            if (a_object == null) { return false; }
            return UnregisterCommands( a_object.GetType(), a_object );
        }

        /// <summary>
        /// Mirrors RegisterCommands, but removal goes by name only, so it also removes a same-named
        /// command that another type or object registered.
        /// </summary>
        public static bool UnregisterCommands( Type a_type, object a_object )
        {
            bool retVal = true;

            // Build binding flags
            var bindingFlags =  BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.FlattenHierarchy;
            if (a_object == null)
            {
                // Static search if the object is null, Instance search otherwise.
                bindingFlags |= BindingFlags.Static;
            }
            else
            {
                bindingFlags |= BindingFlags.Instance;
            }

            // Grab all methods of the type specified.
            var methods = a_type.GetMethods( bindingFlags );

            // Look over all methods available
            foreach (var info in methods)
            {
                // Try to get any attributes
                var attributes = (CSRCommandAttribute[])Attribute.GetCustomAttributes( info, typeof( CSRCommandAttribute ) );

                // Unregister each attribute found
                foreach (CSRCommandAttribute attribute in attributes)
                {
                    // Derives the name the same way as RegisterCommands so the lowercased key
                    // matches.
                    string methodName = string.IsNullOrEmpty( attribute.m_command ) ? info.Name : attribute.m_command;

                    // Unregister the command
                    if (!UnregisterCommand( methodName ))
                    {
                        // A name that is not in the map makes Remove return false, which marks the
                        // whole call as false while the other removals still happen.
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        public static bool UnregisterCommand( string a_command )
        {
            string command = a_command.ToLower();
            // Dictionary.Remove returns false when the key is absent, so unregistering twice
            // reports failure the second time.
            return CommandMap.Remove( command );
        }

        public static void UnregisterAllCommands()
        {
            CommandMap.Clear();
        }

        public static CommandResult ProcessCommand( string a_string )
        {
            if (string.IsNullOrEmpty( a_string ))
            {
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = "Null or Empty string",
                };
            }

            // Find the command string
            var args        = new List<string>();
            // Tokenizer: spaces separate tokens and a double quote starts a token that runs to the
            // next quote. For the input: /give "iron sword" 3 the tokens are "/give", "iron sword"
            // and "3". A missing closing quote takes the rest of the line.
            for (int c = 0; c < a_string.Length;)
            {
                if (a_string[c] == ' ')
                {
                    c++;
                    continue;
                }

                char endChar = ' ';
                if (a_string[c] == '"')
                {
                    c++;
                    endChar = '"';
                }

                int endIndex = a_string.IndexOf( endChar, c );
                string arg = endIndex == -1 ? a_string.Substring( c ) : a_string.Substring( c, endIndex - c );
                args.Add( arg );
                // Moves past the token plus one delimiter; for a quoted token the opening quote
                // was already skipped, so the +1 moves past the closing quote.
                c += arg.Length + 1;
            }

            // There has to be at least 1 arg
            if (args.Count <= 0)
            {
                // Reached when the input contains only spaces.
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = string.Format( "Unable to retrieve a command argument for input[{0}]", a_string ),
                };
            }

            // See if the given command matches a command.
            string argCommand = args[0].ToLower();

            // Remove the '/' if the command is a slash command.
            argCommand = argCommand.TrimStart( '/' );

            // Remove the command from the args
            args.RemoveAt( 0 );

            // See if we have a command match
            Command command;
            // The first token has already been lowercased and every leading slash trimmed, so
            // "//Help" looks up "help".
            if (!CommandMap.TryGetValue( argCommand, out command ))
            {
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = "No command for arg[" + argCommand + "]",
                };
            }

            // Check if missing method info
            if (command.m_methodInfo == null)
            {
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = "MethodInfo not set for - " + command.CommandName,
                };
            }

            // Check if missing method object
            if (!command.m_methodInfo.IsStatic && command.m_methodObject == null)
            {
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = "Method object is null for - " + command.CommandName,
                };
            }

            // Convert each string arg to an object
            var paramInfo = command.m_methodInfo.GetParameters();
            // objArgs lines up with the parameter list. argIndex counts the text tokens used,
            // which can lag behind paramIndex because attribute parameters consume no token.
            var objArgs = new object[paramInfo.Length];
            int argIndex = 0;
            int paramIndex = 0;
            for (; paramIndex < paramInfo.Length; ++paramIndex)
            {
                object argValue = null;
                string argStr = null;
                string error = null;
                var param = paramInfo[paramIndex];
                // A parameter that accepts CSRCommandAttribute receives the command's own
                // attribute instead of a typed token.
                if (typeof( CSRCommandAttribute ).IsAssignableFrom( param.ParameterType ))
                {
                    argValue = command.m_attribute;
                    if (!StringConversion.IsObjectOfType( argValue, param.ParameterType ))
                    {
                        return new CommandResult()
                        {
                            m_returnType = CommandResult.ReturnType.ERROR,
                            m_result = string.Format( "CSRCommandAttribute - Unable to convert attribute[{0}] to type[{1}] - Command[{2}]", 
                                                        argValue, param.ParameterType, command.CommandName ),
                        };
                    }
                }
                else
                {
                    // Check if out of bounds
                    if (argIndex >= args.Count)
                    {
                        // When the tokens run out, optional parameters take their declared
                        // defaults. A required parameter stops the loop early, which the count
                        // check below reports.
                        if (param.IsOptional) 
                        {
                            // Use the default parameter value as no argument was passed.
                            objArgs[paramIndex] = param.DefaultValue;
                            continue;
                        }
                        else
                        {
                            // Break to trigger incorrect parameter count error. Any default parameters were not potentially
                            // set above.
                            break;
                        }
                    }

                    argStr = args[argIndex++];
                    // StringConversion turns the token into the parameter type and sets error when
                    // it cannot.
                    argValue = StringConversion.TryGetObjectFromString( param.ParameterType, argStr, ref error );
                }

                // A null value is treated as a failure too, so neither a converted null nor a
                // missing attribute is ever passed to the method.
                if (argValue == null || !String.IsNullOrEmpty( error ))
                {
                    return new CommandResult()
                    {
                        m_returnType = CommandResult.ReturnType.ERROR,
                        m_result = string.Format( "Cannot convert arg[{0}] to type[{1}] - Error[{2}] - Command[{3}]", 
                                                    argStr, param.ParameterType, error, command.CommandName ),
                    };
                }


                // Store off the object
                objArgs[paramIndex] = argValue;
            }

            // Check for matching count
            if (argIndex != args.Count || paramIndex != paramInfo.Length)
            {
                // Catches both leftover tokens and an early break. For example, a method (int a,
                // int b) called with "cmd 5" stops with paramIndex 1 of 2, and "cmd 5 6 7" ends
                // with argIndex 2 of 3.
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = string.Format( "Parsing arguments[{0}] failed to match params. argIndex[{1}] argCount[{2}] ; paramIndex[{3}] paramCount[{4}] ; Command[{5}]",
                                a_string, argIndex, args.Count, paramIndex, paramInfo.Length, command.CommandName ),
                };
            }

            // Call the method on the command
            try
            {
                // The method's return value is discarded; only whether the call threw decides the
                // result.
                command.m_methodInfo.Invoke( command.m_methodObject, objArgs );
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the invoked method reach here wrapped in a
                // TargetInvocationException, so the inner message is reported when there is one.
                return new CommandResult()
                {
                    m_returnType = CommandResult.ReturnType.ERROR,
                    m_result = string.Format( "Exception[{0}] invoking method for Command[{1}]", 
                                    e.InnerException != null ? e.InnerException.Message : e.Message,  command.CommandName ),
                };
            }

            // Successfully ran the command
            return new CommandResult()
            {
                m_returnType = CommandResult.ReturnType.SUCCESS,
                m_result = string.Format( "Successfully used input[{0}] to call Command[{1}]", a_string, command.CommandName ),
            };
        }
    }
}

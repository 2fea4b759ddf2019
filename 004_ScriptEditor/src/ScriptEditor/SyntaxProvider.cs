using System;
using System.Collections.Generic;

namespace ScriptEditor
{
    /// <summary>
    /// Words that the editor highlights and offers for auto-completion: the script language's
    /// keywords, and the function, variable and define names that the last compile returned.
    /// </summary>
    public static class SyntaxProvider
    {
        private static readonly List<string> keyWords = new List<string>
        {
            "alias", "break", "case", "char", "continue", "default", "define", "do", "else", "float",
            "for", "if", "include", "int", "return", "short", "struct", "switch", "while"
        };

        private static List<string> functions = new List<string>();
        private static List<string> variables = new List<string>();
        private static List<string> defines = new List<string>();

        public static List<string> GetKeyWords
        {
            get
            {
                return keyWords;
            }
        }

        public static List<string> Functions
        {
            get
            {
                return functions;
            }
        }

        public static List<string> Variables
        {
            get
            {
                return variables;
            }
        }

        public static List<string> Defines
        {
            get
            {
                return defines;
            }
        }

        /// <summary>
        /// Each Set replaces the previous list with the one given.
        /// </summary>
        public static void SetFunctions(List<string> list)
        {
            functions = list;
        }

        public static void SetVariables(List<string> list)
        {
            variables = list;
        }

        public static void SetDefines(List<string> list)
        {
            defines = list;
        }
    }
}

/*
 * Reads a text script of "define" lines and turns each into one or more HidCommand objects, each
 * holding a list of HidEvent bindings. The constructor reads the whole file and runs ParseFile,
 * which walks the lines, tracks the current group from starred comment headers and hands each
 * define line to ParseLine. ParseLine splits off the trailing comment and the event name.
 * ParseCommandString splits a CHAIN(...) into several commands with optional D(n) delays, and
 * ParseEventsString resolves each '+'-joined binding through the static define table, raw USB[n]
 * codes, the keyboard-language mapping or a quoted single character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace FastWizard
{
    /// <summary>
    /// One instance holds the result of parsing one file. The path and parsing are only reachable
    /// through the constructor, so a different file needs a new parser.
    /// </summary>
    public class ImportedEventsParser
    {
        /// <summary>
        /// Returns the parser's own list, not a copy, so changes made through it affect this
        /// parser's result. It is empty if no define line in the file produced a command.
        /// </summary>
        public List<HidCommand> ImportedEvents { get { return _importedEvents; } }
        private string _eventsFilePath = "";
        private List<HidCommand> _importedEvents = new List<HidCommand>();

        /// <summary>
        /// Parsing happens inside the constructor, so any exception from opening or reading the
        /// file, such as a missing path, propagates to the caller of new. ImportedEvents is
        /// complete once the constructor returns.
        /// </summary>
        public ImportedEventsParser(string path)
        {
            _eventsFilePath = path;
            ParseFile();
        }

        private void ParseFile()
        {
            // Defines that come before the first group header get an empty group name. A header
            // applies to every following define until the next header.
            string sCurrentGroup = "";
            List<HidCommand> pCommands = null;
            // Splitting on both '\n' and '\r' with RemoveEmptyEntries handles CRLF, LF and CR
            // endings alike and drops blank lines. Lines are not trimmed, so a define or header
            // preceded by whitespace is not recognised.
            string[] lines = OpenEventsFile().Split("\n\r".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            foreach (string l in lines)
            {
                string strLine = l;
                // Only lines beginning exactly with "define" are parsed. ParseLine returns null
                // when there is no space between name and command, and such lines are dropped.
                if (strLine.StartsWith("define"))
                {
                    pCommands = ParseLine(strLine);
                    if (pCommands != null) 
                    {
                        
                        foreach (HidCommand command in pCommands)
                        {
                            // The group is stamped here rather than in ParseLine because only this
                            // loop knows the current header.
                            command.GroupName = sCurrentGroup;
                            _importedEvents.Add(command);
                        }
                    }
                }
                else if (strLine.StartsWith("// ") && strLine.Contains('*'))
                {
                    // TrimStart takes a set of characters, not a prefix, so every leading '/' and
                    // ' ' is removed. With TrimEnd removing trailing spaces and '*', "// Movement
                    // ***" becomes "Movement", while "// *** Movement ***" keeps its leading stars
                    // as "*** Movement".
                    strLine = strLine.TrimStart("//// ".ToCharArray());
                    sCurrentGroup = strLine.TrimEnd(" *".ToCharArray());
                }
            }
        }

        /// <summary>
        /// Splits one define line into event name, command text and comment, then names the
        /// commands. Example: "define JUMP SPC // leap" gives one command named JUMP with comment "
        /// leap" (the leading space is kept). A CHAIN producing three commands gives JUMP, JUMP_1
        /// and JUMP_2, all sharing the same comment.
        /// </summary>
        private List<HidCommand> ParseLine(string line)
        {
            List<HidCommand> ret = new List<HidCommand>();
            // The first "//" anywhere on the line starts the comment, and everything before it is
            // the definition.
            int spos=line.IndexOf("//");
            string comment ="";
            string eventDefinition="";
            if (spos != -1)
            {
                comment = line.Substring(spos + 2);
                eventDefinition = line.Substring(0, spos);
            }
            else
            {
                eventDefinition = line;
            }
            

            // Tabs become spaces and runs of spaces collapse to one. For example, "define\tJUMP
            // SPC" becomes "define JUMP SPC", so a single space separates the prefix, the name and
            // the command.
            string text = eventDefinition;
            text = text.Replace('\t', ' ');
            while (text.IndexOf("  ") != -1) 
                text = text.Replace("  "," ");
            // The prefix is removed only when a space follows it. The trailing blanks are then cut
            // so the command text ends on its last real character.
            if (text.StartsWith("define ")) text = text.Substring("define ".Length);
            text = text.TrimEnd("\t ".ToCharArray());

            // With no space there is no command text, and null tells ParseFile to skip the line.
            int pos = text.IndexOf(' ');
            if (pos == -1) return null;
            string eventName = text.Substring(0,pos);
            string commandString = text.Substring(pos+1);

            // This may return an empty list, for example for "CHAIN(D(10))". In that case the
            // define adds nothing, but ParseLine still returns a non-null list.
            List<HidCommand> commands = ParseCommandString(commandString); 

            int count = 0;
            foreach (HidCommand cmd in commands)
            {
                cmd.EventName = eventName;
                cmd.Comment = comment;
                // The first command keeps the bare name and later ones get _1, _2 and so on, so
                // the commands of one define have distinct EventNames. Names coming from different
                // defines are not compared.
                if (count != 0) 
                    cmd.EventName = cmd.EventName + "_" + count.ToString();
                ret.Add(cmd);
                count++;
            }

            return ret;
        }

        /// <summary>
        /// Recognises a delay token "D(n)" and returns n, or -1 when the token is not a delay.
        /// Example: "D(250)" gives 250, while "D(x)" and "D(5" give -1, and "A" gives -1 because it
        /// does not start with "D(". Callers treat -1 as "not a delay".
        /// </summary>
        private int GetDelay(string str)
        {
            if (str.IndexOf("D(") != 0) return -1;
            string intstr = str.Substring(2);
            if (intstr.IndexOf(')')==-1) return -1;
            // TrimEnd strips every trailing ')', so "D(5))" also yields 5. Anything non-numeric
            // left behind, or an empty "D()", makes Convert.ToInt32 throw; the exception is caught
            // and -1 is returned.
            intstr = intstr.TrimEnd(')');
            try
            {
                int value = Convert.ToInt32(intstr);
                return value;
            }
            catch (Exception) { }
            return -1;
        }

        /// <summary>
        /// Turns the command text into HidCommands. Plain text becomes one command whose events are
        /// its '+' bindings. CHAIN(...) text is split on commas into several commands, kept in
        /// order. Example: "CHAIN(D(50),LCTL+C,ESC)" gives two commands: LCTL+C with Delay 50, and
        /// ESC with the default Delay of HidCommand.
        /// </summary>
        private List<HidCommand> ParseCommandString(string commandStr)
        {
            List<HidCommand> ret = new List<HidCommand>();

            // CHAIN must stand at the very start of the command text and match case exactly.
            if (commandStr.IndexOf("CHAIN")==0)
            {
                string chainStr = commandStr;
                // Removes the keyword, then any leading mix of '(', spaces and tabs. After
                // trailing blanks are cut, one closing ')' is removed at the end.
                chainStr = chainStr.Substring("CHAIN".Length).TrimStart("( \t".ToCharArray());
                chainStr = chainStr.TrimEnd(" \t".ToCharArray());
                if (chainStr.EndsWith(")")) chainStr = chainStr.Remove(chainStr.Length - 1);
                chainStr = chainStr.Replace("\t", "");
                // All blanks inside the chain are dropped before splitting, so "CHAIN( A + B ,
                // D(10) , C )" reads as A+B, D(10) and C.
                chainStr = chainStr.Replace(" ", "");
                // Each comma-separated part is either a D(n) delay or the '+' bindings of one
                // command.
                string[] commandsStr=chainStr.Split(',');
                // A delay applies only to the next command. It is reset to -1 after every
                // non-delay part, and when two delays appear in a row the later one wins.
                int delay= -1;
                foreach ( string commStr in commandsStr)
                {
                    int d = GetDelay(commStr);
                    if (d != -1)
                    {
                        delay=d;
                    }
                    else
                    {
                        HidEventList evenList = ParseEventsString(commStr);
                        if (evenList.Count != 0)
                        {
                            HidCommand pCommand = new HidCommand();
                            // Delay is assigned only when a D(n) came just before this part;
                            // otherwise the command keeps the HidCommand default.
                            if (delay != -1) pCommand.Delay = delay;
                            pCommand.Events = evenList;
                            ret.Add(pCommand);
                        }
                        delay = -1;
                    }
                }

            }
            else
            {
                // Without CHAIN no delay is parsed, so a "D(n)" here goes through
                // ParseEventsString as a binding name.
                HidEventList evenList = ParseEventsString(commandStr);
                if (evenList.Count != 0)
                {
                    HidCommand pCommand = new HidCommand();
                    pCommand.Events = evenList;
                    ret.Add(pCommand);
                }

            }
            return ret;
         }

        /// <summary>
        /// Builds one event per '+'-separated binding, in order. It tries a raw USB[n] code first,
        /// then the static define table, then the project's keyboard-language mapping, and finally
        /// a quoted single character. Unresolved bindings become NullEvent copies, so the list
        /// always has one more event than the text has '+' signs.
        /// </summary>
        private HidEventList ParseEventsString(string eventsString)
        {
            HidEventList evenList = new HidEventList();
            HidEvent pEvent=null;
            string[] bindings = eventsString.Split('+');
            uint code=0;
            string nameXml="";
            for (int i = 0; i < bindings.Length; i++)
            {
                // pEvent and code are reset for each binding, so a failed binding never reuses the
                // previous binding's event or code.
                pEvent = null;
                nameXml = bindings[i];
                code=0;
                // "USB[n]" gives a raw keyboard code in decimal, as the script writer writes it.
                // Convert.ToByte accepts only 0 to 255. A value outside that range or a bad number
                // leaves pEvent null, so the binding falls back to the null event.
                if (bindings[i].Contains("USB["))
                {
                    // The text after "USB[" is taken, with any characters before it ignored, and
                    // all trailing ']' are trimmed. Events built in this branch get no Name.
                    nameXml = bindings[i].Substring(bindings[i].IndexOf("USB[") + "USB[".Length);
                    nameXml = nameXml.TrimEnd(']');
                    try { code = Convert.ToByte(nameXml, 10);
                        pEvent = new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button,code);
                    }
                    catch (Exception) { code = 0;}
                    
                }
                else
                {
                    // Exact, case-sensitive match against the static table. For keyboard entries,
                    // a hit yields a copy that already carries its Name.
                    pEvent = GetHidEventForDefine(nameXml);
                    if (pEvent == null) // key name not found, try to find a keyboard translator matching the name
                    {
                        
                        nameXml = bindings[i];

                        // Looks the name up for the project's keyboard language. The code treats a
                        // result of 0 as not found.
                        code = HIDKeyMapping.GetKeyUSBCodeFromName(nameXml,Parameters.Project.KeyboardLang);
                        bool bValid = true;
                        if (code == 0)
                        {
                            // Fallback for a quoted character. "'a'" gives the name "a". An
                            // escaped form with a backslash in second position, such as "'\''",
                            // gives the character after the backslash, here "'". Any other shape
                            // marks the binding invalid.
                            if (nameXml.Length >= 3 && nameXml[0] == '\'')
                            {
                                if (nameXml[1] != '\\')
                                {
                                    if (nameXml[2] != '\'') 
                                        bValid = false;
                                    else nameXml = nameXml.Substring(1, 1);
                                }
                                else
                                {
                                    if (nameXml.Length < 4 || nameXml[3] != '\'')
                                        bValid = false;
                                    else nameXml = nameXml.Substring(2, 1);
                                }
                            }
                            else 
                                bValid = false;
                        }

                        // When the mapping found a code, Name is the whole binding text as
                        // written. When only the quoted form matched, the event is built with code
                        // 0 and Name set to the bare character.
                        if (bValid)
                        {
                            pEvent = new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button, code);
                            pEvent.Name = nameXml;
                        }
                    }
                }
                // An unresolved binding still takes a slot, as a copy of HidEvent.NullEvent, so
                // the bindings after it keep their positions in the list.
                if(pEvent==null) pEvent = HidEvent.NullEvent.Clone();
                
                evenList.Add(pEvent);
            }
            return evenList;
        }
        /// <summary>
        /// Reads the whole file as one string. The using blocks close the file even if reading
        /// throws, and StreamReader reads UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        private string OpenEventsFile()
        {
            string str = "";
            using (FileStream fs = File.OpenRead(_eventsFilePath))
            using (StreamReader sr = new StreamReader(fs))
            {
                str = sr.ReadToEnd();
            }
            return str;
        }

        /// <summary>
        /// Returns null for a name that is not in the table, and otherwise a Clone of the stored
        /// entry rather than the shared instance. It is protected so a derived class can reach the
        /// same table.
        /// </summary>
        protected HidEvent GetHidEventForDefine(string defStr)
        {
            if (!definesDictionary.ContainsKey(defStr)) return null;
            else return definesDictionary[defStr].Clone();
        }

        // list of all available customdefined keys
        private static Dictionary<string, HidEvent> definesDictionary = new Dictionary<string, HidEvent>();
        /// <summary>
        /// Static field initializers run in textual order, so definesDictionary already exists when
        /// this initializer calls InitializeDefinesDictionary. Moving this field above the
        /// dictionary would make the first Add hit a null reference.
        /// </summary>
        static bool bDefinesDictionaryInitialized = InitializeDefinesDictionary();
        /// <summary>
        /// Fills the table once, during type initialization. Keys must stay unique: Dictionary.Add
        /// throws on a duplicate, and an exception here fails the static initializer so the type
        /// becomes unusable. Pairs such as SHF and LSHF, ALT and LALT, and CTL and LCTL are
        /// separate keys holding the same code.
        /// </summary>
        private static bool InitializeDefinesDictionary()
        {
            // Keyboard entries use the same code space as "USB[n]" bindings.
            definesDictionary.Add("ESC", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,41));
            definesDictionary.Add("F1", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,58));
            definesDictionary.Add("F2", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,59));
            definesDictionary.Add("F3", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,60));
            definesDictionary.Add("F4", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,61));
            definesDictionary.Add("F5", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,62));
            definesDictionary.Add("F6", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,63));
            definesDictionary.Add("F7", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,64));
            definesDictionary.Add("F8", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,65));
            definesDictionary.Add("F9", new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button,66));
            definesDictionary.Add("F10", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 67));
            definesDictionary.Add("F11", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 68));
            definesDictionary.Add("F12", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 69));
            definesDictionary.Add("F13", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 104));
            definesDictionary.Add("F14", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 105));
            definesDictionary.Add("F15", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 106));
            definesDictionary.Add("F16", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 107));
            definesDictionary.Add("F17", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 108));
            definesDictionary.Add("F18", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 109)); 
            definesDictionary.Add("F19", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 110));
            definesDictionary.Add("F20", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 111));
            definesDictionary.Add("F21", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 112));
            definesDictionary.Add("F22", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 113));
            definesDictionary.Add("F23", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 114));
            definesDictionary.Add("F24", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 115));
            definesDictionary.Add("PRNTSCRN", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 70));
            definesDictionary.Add("SCRLCK", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 71));
            definesDictionary.Add("BRK", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 72));
            definesDictionary.Add("BSP", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 42));
            definesDictionary.Add("TAB", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 43));
            definesDictionary.Add("CAPS", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 57));
            definesDictionary.Add("ENT", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 40));
            definesDictionary.Add("LSHF", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 225));
            definesDictionary.Add("RSHF", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 229));
            definesDictionary.Add("LCTL", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 224));
            definesDictionary.Add("LWIN", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 227));
            definesDictionary.Add("LALT", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 226));
            definesDictionary.Add("SHF", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 225));
            definesDictionary.Add("ALT", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 226));
            definesDictionary.Add("CTL", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 224));
            definesDictionary.Add("SPC", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 44));
            definesDictionary.Add("RALT", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 230));
            definesDictionary.Add("RWIN", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 231));
            definesDictionary.Add("RCTL", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 228));
            definesDictionary.Add("INS", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 73));
            definesDictionary.Add("HOME", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 74));
            definesDictionary.Add("PGUP", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 75));
            definesDictionary.Add("DEL", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 76));
            definesDictionary.Add("END", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 77));
            definesDictionary.Add("PGDN", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 78));
            definesDictionary.Add("UARROW", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 82));
            definesDictionary.Add("DARROW", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 81));
            definesDictionary.Add("LARROW", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 80));
            definesDictionary.Add("RARROW", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 79));
            definesDictionary.Add("NUML", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 83));
            definesDictionary.Add("KP0", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 98));
            definesDictionary.Add("KP1", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 89));
            definesDictionary.Add("KP2", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 90));
            definesDictionary.Add("KP3", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 91));
            definesDictionary.Add("KP4", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 92));
            definesDictionary.Add("KP5", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 93));
            definesDictionary.Add("KP6", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 94));
            definesDictionary.Add("KP7", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 95));
            definesDictionary.Add("KP8", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 96));
            definesDictionary.Add("KP9", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 97));
            definesDictionary.Add("KPENT", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 88));
            definesDictionary.Add("APPS", new HidEvent(HidEvent.enHidType.Keyboard,HidEvent.enControlType.Button, 101));

            // Names are assigned at this point, when only the keyboard entries exist, using the
            // QWERTY layout whatever the project language is. The game and mouse entries added
            // below get no Name. Setting a property on a value does not change the dictionary, so
            // iterating Keys stays valid.
            foreach(string key in definesDictionary.Keys)
                definesDictionary[key].Name=definesDictionary[key].GetButtonName(Parameters.KeyboardLayout.QWERTY);


            // Game buttons use their button number as the code, 1 to 32.
            definesDictionary.Add("DX1", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 1));
            definesDictionary.Add("DX2", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 2));
            definesDictionary.Add("DX3", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 3));
            definesDictionary.Add("DX4", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 4));
            definesDictionary.Add("DX5", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 5));
            definesDictionary.Add("DX6", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 6));
            definesDictionary.Add("DX7", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 7));
            definesDictionary.Add("DX8", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 8));
            definesDictionary.Add("DX9", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 9));
            definesDictionary.Add("DX10", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 10));
            definesDictionary.Add("DX11", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 11));
            definesDictionary.Add("DX12", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 12));
            definesDictionary.Add("DX13", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 13));
            definesDictionary.Add("DX14", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 14));
            definesDictionary.Add("DX15", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 15));
            definesDictionary.Add("DX16", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 16));
            definesDictionary.Add("DX17", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 17));
            definesDictionary.Add("DX18", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 18));
            definesDictionary.Add("DX19", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 19));
            definesDictionary.Add("DX20", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 20));
            definesDictionary.Add("DX21", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 21));
            definesDictionary.Add("DX22", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 22));
            definesDictionary.Add("DX23", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 23));
            definesDictionary.Add("DX24", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 24));
            definesDictionary.Add("DX25", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 25));
            definesDictionary.Add("DX26", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 26));
            definesDictionary.Add("DX27", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 27));
            definesDictionary.Add("DX28", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 28));
            definesDictionary.Add("DX29", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 29));
            definesDictionary.Add("DX30", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 30));
            definesDictionary.Add("DX31", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 31));
            definesDictionary.Add("DX32", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, 32));

            // Hat directions use codes 1 to 8, going round in the order listed.
            definesDictionary.Add("DXHATUP", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 1));
            definesDictionary.Add("DXHATUPRIGHT", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 2));
            definesDictionary.Add("DXHATRIGHT", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 3));
            definesDictionary.Add("DXHATDOWNRIGHT", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 4));
            definesDictionary.Add("DXHATDOWN", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 5));
            definesDictionary.Add("DXHATDOWNLEFT", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 6));
            definesDictionary.Add("DXHATLEFT", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 7));
            definesDictionary.Add("DXHATUPLEFT", new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, 8));

            // Mouse buttons are numbered 1 to 5 in the same way as the game buttons.
            definesDictionary.Add("MOUSE_LEFT", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 1));
            definesDictionary.Add("MOUSE_RIGHT", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 2));
            definesDictionary.Add("MOUSE_CENTER", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 3));
            definesDictionary.Add("MOUSE_BTN4", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 4));
            definesDictionary.Add("MOUSE_BTN5", new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 5));

            return true;
        }
      


    }
}

/*
 * Describes one terminal command: its handler, which takes CommandArg arrays, its minimum and
 * maximum argument counts, help and hint text, aliases, and two autocomplete callbacks.
 */
using System;
using System.Collections.Generic;

namespace CommandTerminal {
    public struct CommandInfo {
        public Action<CommandArg[]> proc;
        public Action<string, List<string>> autocompleteProc;
        public string name;
        public int max_arg_count;
        public int min_arg_count;
        public string help;
        public string hint;
        public List<string> aliases;
        public Func<List<string>> autocomplete;
    }
}

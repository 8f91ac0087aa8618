/*
 * Classifies terminal log entries and stores each message with its type and stack trace.
 */
using System;

namespace CommandTerminal {
    public enum TerminalLogType {
        Error, Assert, Warning, Message, Exception, Input, ShellMessage
    }

    public struct LogItem {
        public TerminalLogType type;
        public string message;
        public string stack_trace;
    }
}

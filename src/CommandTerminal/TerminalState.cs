/*
 * Three terminal display states: closed, open small or open full; Close is the default.
 */
namespace CommandTerminal {
    public enum TerminalState { Close, OpenSmall, OpenFull }
}

public enum PortStatus
{
    /// <summary>
    /// Explicit values, so reordering the lines keeps stored numbers unchanged.
    /// </summary>
    Closed = 0,
    Input = 1, //aka, input from your perspective: only receiving a signal from another object
    Output = 2, //aka, output from your perspective: only sending a signal out to other objects
    Hidden = 3  //Bidirectional: both sending and recieving a signal from other objects
}

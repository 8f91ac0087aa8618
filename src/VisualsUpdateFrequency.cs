/// <summary>
/// There are 3 main options for updating visuals of machines, expressed by the given enum.
/// See the 'MachineVisuals' class for some explanation on each option.
/// </summary>
public enum VisualsUpdateFrequency
{
    /// <summary>
    /// Implicit from NoVisualUpdates = 0, so an unset field asks for no visual updates;
    /// AlwaysUpdate is 3.
    /// </summary>
    NoVisualUpdates, //this means no visual updates are necessary. I think this is currently unused.
    UpdateOnlyAudio, //updateonly audio means only audio updates whenever we are within audio listening range. Also I think this one is dead
    UpdateWhenOnMap, //this means update whenever the map checkbox is checked. this is pretty much only for things that need to be approximately right from afar yet dont need good perf.
    AlwaysUpdate //Always schedule updates.
}

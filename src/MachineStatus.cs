/// <summary>
/// This is the 'status' a machine can have, as set by it's simulation, and that is communicated to the player.</para>
/// Not all these statuses are utilized by every machine; for example, the belt only has the working and paused statuds
/// </summary>
public enum MachineStatus
{
    /// <summary>
    /// When a Machine has no meaningful current status or is off. This will not be communicated to the player.
    /// </summary>
    None,

    /// <summary>
    /// When a Machine is on, has power, and is doing some generic processing, such as e.g. trying to take resources 
    /// from a chest, but hasn't quite completed that processing such that it can be considered truly working
    /// </summary>
    Working, 

    /// <summary>
    /// When a Machine is both "working" and has a non-zero efficiency (budgeted by cores), and is trying to make and output 
    /// some resource
    /// </summary>
    MakingResource,  
    
    /// <summary>
    /// When a Machine's fuel not being properly supplied prohibits it from running
    /// </summary>
    OutOfFuel,

    /// <summary>
    /// When a Machine's power not being properly supplied prohibits it from running
    /// </summary>
    OutOfPower,

    /// <summary>
    /// When a Machine needs ingredients (such as an input of some recipe), but none are provided for recipe machines 
    /// like assemblers and smelters
    /// </summary>
    OutOfIngredients,

    /// <summary>
    /// When no recipe has been set for a machine such as an assembler or a smelter
    /// </summary>
    NoRecipeSet,  

    /// <summary>
    /// When a machine is un-repaired (as reported by the repair flag in the machine's MachineBehaviour), and isn't functioning
    /// </summary>
    Damaged,

    /// <summary>
    /// When filter settings won't allow a machine such as a Transport Depot to fuction (there is nothing it can do)
    /// </summary>
    Filtering, 

    /// <summary>
    /// Values are implicit from None = 0: Paused is 9 and NeedCranking 12. Inserting a status
    /// anywhere but the end renumbers every later one.
    /// </summary>
    Paused,
    GenericError,
    NeedAccumEnergy,
    /// <summary>
    /// Last value; append new statuses after it so stored numbers keep their meaning.
    /// </summary>
    NeedCranking
}

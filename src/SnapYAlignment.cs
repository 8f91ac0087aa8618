/// <summary>
/// Four fixed pairings, two sliding modes, then AutoFail as value 6.
/// </summary>
public enum SnapYAlignment
{
    NewBot_to_OldBot, //you are building a slope downwards
    NewBot_to_OldTop, //you are building a slope upwards
    NewTop_to_OldBot, //you are building a slope downwards
    NewTop_to_OldTop, //you are building a slope upwards
    AllowSliding_NewTop, //snap faces if new button close to old top
    AllowSliding_NewBot, //snap faces if new top close to old bot
    AutoFail
};

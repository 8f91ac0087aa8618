using System;

namespace BeautifyEffect
{
    /// <summary>
    /// Delegate that allows to intercept current focus distance and return an unlimited float, usually used for auto-focus feature.
    /// </summary>
    public delegate float OnBeforeFocusEvent(float currentFocusDistance);
}

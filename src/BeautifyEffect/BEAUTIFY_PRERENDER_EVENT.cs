/*
 * Selects the pre-render event, OnPreCull at 0 or OnPreRender at 1.
 */
namespace BeautifyEffect
{
    public enum BEAUTIFY_PRERENDER_EVENT
    {
        OnPreCull = 0,
        OnPreRender = 1
    }
}

/*
 * Bokeh composition is Integrated, at 0, or Separated, at 1, both numbered explicitly.
 */
namespace BeautifyEffect
{
    public enum BEAUTIFY_BOKEH_COMPOSITION
    {
        Integrated = 0,
        Separated = 1,
    }
}

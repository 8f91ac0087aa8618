/*
 * Holds the sprite, controller display name and glyph name found for one button prompt.
 */
using UnityEngine;

public class GlyphInfo
{
    public Sprite sprite;
    public string controllerName;
    public string glyphName;

    public GlyphInfo(Sprite sprite, string controllerName, string glyphName)
    {
        this.sprite = sprite;
        this.controllerName = controllerName;
        this.glyphName = glyphName;
    }
}

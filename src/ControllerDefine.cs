/*
 * Asset describing one controller: its Rewired type, an optional companion define, a display name,
 * a GUID string, a sprite atlas, and glyph entries that map element ids to sprite names.
 * GetGlyphForAction returns the first entry that matches a binding's element id and whose sprite
 * exists in the atlas.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;

[CreateAssetMenu(fileName = "ControllerDefine", menuName = "ControllerDefine", order = 3)]
public class ControllerDefine : ScriptableObject
{
    public Rewired.ControllerType controllerType;
    public ControllerDefine companionDefine;
    public string controllerName;
    public string controllerGuidString;
    public SpriteAtlas glyphAtlas;
    public GlyphDefine[] glyphs;
    public Guid controllerGuid
    {
        get
        {
            // A string that fails to parse yields Guid.Empty.
            Guid.TryParse(controllerGuidString, out Guid myGuid);
            return myGuid;
        }
    }

    public GlyphInfo GetGlyphForAction(Rewired.ActionElementMap aem)
    {
        if (glyphs == null || aem == null)
            return null;

        for (int i = 0; i < glyphs.Length; i++)
        {
            // Entries with a negative elementId never match, and a define named "Mouse" reports
            // its controller name as "Keyboard".
            if (glyphs[i].elementId >= 0 && glyphs[i].elementId == aem.elementIdentifierId && glyphAtlas.GetSprite(glyphs[i].glyphName) != null)
                return new GlyphInfo(glyphAtlas.GetSprite(glyphs[i].glyphName), controllerName == "Mouse" ? "Keyboard" : controllerName, glyphs[i].glyphName);
        }

        Debug.LogError("Missing glyph for action: " + aem.elementIdentifierId + ", which maps to " + aem.actionDescriptiveName);
        return null;
    }
}

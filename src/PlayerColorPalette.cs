/*
 * Asset holding six colors for parts of a player's suit, created from the Player menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName= "Player Color Palette_", menuName = "Player")]
public class PlayerColorPalette : ScriptableObject {
    public Color gloveColor;
    public Color blastShieldColor;
    public Color suitColor;
    public Color stripeColor1;
    public Color stripeColor2;
    public Color accessoryColor;
}

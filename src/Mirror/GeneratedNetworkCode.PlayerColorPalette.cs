/*
 * Converts a PlayerColorPalette to and from Mirror network data as a presence flag followed by six
 * colors, and reads an int list through the generic list reader. Writer and reader must keep the
 * same color order, since the data holds no field names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static partial class GeneratedNetworkCode
    {
        public static List<int> ReadIntList(NetworkReader reader)
        {
            return NetworkReaderExtensions.ReadList<int>(reader);
        }
        public static void _Write_PlayerColorPalette(NetworkWriter writer, PlayerColorPalette value)
        {
            // Casting to object bypasses UnityEngine.Object's overloaded equality, so only a true
            // null reference writes the false flag.
            if ((object)value == null)
            {
                writer.WriteBool(false);
                return;
            }
            writer.WriteBool(true);
            writer.WriteColor(value.gloveColor);
            writer.WriteColor(value.blastShieldColor);
            writer.WriteColor(value.suitColor);
            writer.WriteColor(value.stripeColor1);
            writer.WriteColor(value.stripeColor2);
            writer.WriteColor(value.accessoryColor);
        }

        public static PlayerColorPalette _Read_PlayerColorPalette(NetworkReader reader)
        {
            if (!reader.ReadBool())
                return null;
            // Every non-null read creates a fresh ScriptableObject instance.
            PlayerColorPalette _PlayerColorPalette = ScriptableObject.CreateInstance<PlayerColorPalette>();
            _PlayerColorPalette.gloveColor = reader.ReadColor();
            _PlayerColorPalette.blastShieldColor = reader.ReadColor();
            _PlayerColorPalette.suitColor = reader.ReadColor();
            _PlayerColorPalette.stripeColor1 = reader.ReadColor();
            _PlayerColorPalette.stripeColor2 = reader.ReadColor();
            _PlayerColorPalette.accessoryColor = reader.ReadColor();
            return _PlayerColorPalette;
        }
    }
}

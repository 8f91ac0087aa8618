using System;
using System.Collections.Generic;
using MessagePack.Formatters;

namespace MessagePack.Resolvers
{
    /// <summary>
    /// Hands out the game's own formatters (MessagePack.Formatters) for the save types they are
    /// written for, one shared instance each, and null for every other type so that the next
    /// resolver in a composite takes over.
    /// </summary>
    public sealed class GeneratedResolver : IFormatterResolver
    {
        public static readonly IFormatterResolver Instance = new GeneratedResolver();

        /// <summary>
        /// Every value must implement IMessagePackFormatter of exactly its key type, or the cast in
        /// FormatterCache throws InvalidCastException the first time that type is requested.
        /// </summary>
        private static readonly Dictionary<Type, object> FormattersByType = new Dictionary<Type, object>
        {
            { typeof(global::SaveState), new SaveStateFormatter() },
            { typeof(global::SaveState.CraftingSaveData), new SaveState_CraftingSaveDataFormatter() },
            { typeof(global::SaveState.SaveMetadata), new SaveState_SaveMetadataFormatter() },
            { typeof(global::SaveState.PlayerSaveInfo), new SaveState_PlayerSaveInfoFormatter() },
            { typeof(global::SaveState.BuildableSaveData), new SaveState_BuildableSaveDataFormatter() },
            { typeof(global::SaveState.InventorySaveInfo), new SaveState_InventorySaveInfoFormatter() },
            { typeof(global::SaveState.InventorySaveInfo.ResourceStackSaveInfo), new SaveState_InventorySaveInfo_ResourceStackSaveInfoFormatter() },
            { typeof(global::SaveState.GameModeSettingSaveInfo), new SaveState_GameModeSettingSaveInfoFormatter() },
            { typeof(global::SaveState.ToolbarSettingsData), new SaveState_ToolbarSettingsDataFormatter() },
            { typeof(global::SaveState.VoxelandSaveInfo), new SaveState_VoxelandSaveInfoFormatter() },
            { typeof(global::SaveState.DetectionState), new SaveState_DetectionStateFormatter() },
            { typeof(global::SaveState.InteractionState), new SaveState_InteractionStateFormatter() },
            { typeof(global::QueuedCraftable), new QueuedCraftableFormatter() },
            { typeof(global::QueuedCraftable.ResCount), new QueuedCraftable_ResCountFormatter() },
            { typeof(global::PropStreaming.InstanceLookup), new MessagePack.Formatters.PropStreaming.InstanceLookupFormatter() },
        };

        /// <summary>
        /// Private, so Instance is the only object and every caller shares these formatters.
        /// </summary>
        private GeneratedResolver()
        {
        }

        public IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        private static class FormatterCache<T>
        {
            /// <summary>
            /// A generic static class runs this initializer once per T, so each type costs one
            /// dictionary lookup. Types not listed cache null, which hands them to the next
            /// resolver.
            /// </summary>
            internal static readonly IMessagePackFormatter<T> Formatter =
                FormattersByType.TryGetValue(typeof(T), out object formatter) ? (IMessagePackFormatter<T>)formatter : null;
        }
    }
}

namespace BeautifyEffect
{
    /// <summary>
    /// Defines the render stage in which the outline is to be rendered on top of the scene.
    /// </summary>
    public enum BEAUTIFY_OUTLINE_STAGE
    {
        /// <summary>
        /// Outline is rendered before bloom and depth of field.
        /// </summary>
        BeforeBloom,

        /// <summary>
        /// Outline is rendered after bloom, depth of field and nigh vision.
        /// </summary>
        AfterBloom = 10,
    }
}

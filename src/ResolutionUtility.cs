/// <summary>
/// Classifies screen resolutions by shape.
/// </summary>
public static class ResolutionUtility
{
    /// <summary>
    /// Aspect ratio halfway between 16:10 (1.6) and 16:9 (1.78).
    /// </summary>
    private const float Threshold16x10 = (16f / 10f + 16f / 9f) / 2f;

    /// <summary>
    /// Normal for 16:9 and wider screens, Resolution_16_10 for taller ones (16:10, 4:3, ...).
    /// </summary>
    public static ResolutionMode GetResolutionMode(ScreenshotResolution resolution)
    {
        if (resolution == null || resolution.m_Height <= 0)
        {
            return ResolutionMode.Normal;
        }
        float aspect = (float)resolution.m_Width / resolution.m_Height;
        return aspect < Threshold16x10 ? ResolutionMode.Resolution_16_10 : ResolutionMode.Normal;
    }
}

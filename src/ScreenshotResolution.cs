using System;
using UnityEngine;

/// <summary>
/// A screen resolution as saved in the settings (JSON); ToString gives "WxH".
/// </summary>
[Serializable]
public class ScreenshotResolution
{
    public int m_Width;
    public int m_Height;
    public int m_refreshRate;

    public ScreenshotResolution()
    {
    }

    public ScreenshotResolution(int width, int height)
    {
        m_Width = width;
        m_Height = height;
    }

    public ScreenshotResolution(Resolution resolution)
    {
        m_Width = resolution.width;
        m_Height = resolution.height;
        m_refreshRate = resolution.refreshRate;
    }

    public override string ToString()
    {
        return $"{m_Width}x{m_Height}";
    }
}

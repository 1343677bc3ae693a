/// <summary>
/// Screen shape: Normal is 16:9 or wider, Resolution_16_10 anything taller (16:10, 4:3).
/// </summary>
public enum ResolutionMode
{
    Normal = 0,
    Resolution_16_10 = 1
}

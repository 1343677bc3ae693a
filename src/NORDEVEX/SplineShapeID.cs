namespace NORDEVEX
{
    /// <summary>
    /// Key of a spline shape in the WeaponSplineShapeManifest.
    /// </summary>
    public enum SplineShapeID
    {
        None
    }
}

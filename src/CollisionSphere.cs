/// <summary>
/// One of the spheres a character controller probes its surroundings with.
/// </summary>
public class CollisionSphere
{
}

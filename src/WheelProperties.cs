/// <summary>
/// Adds no members of its own to ItemProperties.
/// </summary>
public class WheelProperties : ItemProperties
{
}

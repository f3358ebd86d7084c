/// <summary>
/// Holds a single static method whose body is empty, so calling it does nothing.
/// </summary>
public class AOTDummy
{
    public static void Dummy()
    {
    }
}

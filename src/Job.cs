/// <summary>A delivery job; the fire game keeps none running.</summary>
public class Job
{
}

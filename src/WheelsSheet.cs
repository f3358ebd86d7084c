/// <summary>The wheels of the vehicle in the garage, reached from the garage with the vehicle it shows.</summary>
public class WheelsSheet : SSMenuSheet
{
	public VehicleInputManager VIM { get; set; }
}

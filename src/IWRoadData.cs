/// <summary>A road where it crosses a cell's side: the side and the waypoint there.</summary>
public class IWRoadData
{
	public IWDirection direction;
	public TrafficWaypoint waypoint;

	public IWRoadData(IWDirection direction, TrafficWaypoint waypoint)
	{
		this.direction = direction;
		this.waypoint = waypoint;
	}
}

using System.Collections.Generic;

/// <summary>A request sent to the game's server: its path and its arguments.</summary>
public class APIRequest
{
	public string Url;
	public Dictionary<string, object> Data;

	public APIRequest(string url, Dictionary<string, object> data)
	{
		Url = url;
		Data = data;
	}
}

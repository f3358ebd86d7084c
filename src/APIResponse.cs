using System.Collections;

/// <summary>
/// The server's answer to a request: the reply's values, or the error code it gave ("HTTP Error"
/// when the server could not be reached), with what the sender handed in.
/// </summary>
public class APIResponse
{
	public APIRequest Request;
	public IDictionary Dict;
	public string Error;
	public object Context;
	public APIManager.ResponseCallback Callback;

	public bool IsResponseSuccess()
	{
		return string.IsNullOrEmpty(Error);
	}
}

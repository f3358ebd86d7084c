using System;

/// <summary>The start: the stand-in server, the scene Intro, then typed commands until end of input or quit.</summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Host.Start();
		string line;
		while (!Host.Quit && (line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit") break;
			Host.Run(line);
		}
	}
}

/// <summary>The sides of a world cell, as flags so that a set of sides fits one value.</summary>
[System.Flags]
public enum IWDirection { IWNorth = 1, IWEast = 2, IWSouth = 4, IWWest = 8 }

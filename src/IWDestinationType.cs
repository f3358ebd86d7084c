/// <summary>What a route leads to: a fire (1), a job's destination (2), the fire depot (3), a fuel station (4).</summary>
public enum IWDestinationType { IWDestination1 = 1, IWDestination2, IWDestination3, IWDestination4 }

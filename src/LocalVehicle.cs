/*
 * Holds a vehicle's id, fires and distance, and converts them to and from a three-item list in the
 * order id, fires, distance.
 */
using System.Collections.Generic;
using System.Collections;

public class LocalVehicle
{
    public int _id;
    public int _fires;
    public int _distance;

    public LocalVehicle(int id, int fires, int distance)
    {
        _id = id;
        _fires = fires;
        _distance = distance;
    }

    public LocalVehicle(IList lst)
    {
        // Each item must be a boxed long, because unboxing any other type throws
        // InvalidCastException.
        _id = (int)((long)lst[0]);
        _fires = (int)((long)lst[1]);
        _distance = (int)((long)lst[2]);
    }

    public IList Serialize()
    {
        List<int> lst = new List<int>();
        lst.Add(_id);
        lst.Add(_fires);
        lst.Add(_distance);
        return lst;
    }
}

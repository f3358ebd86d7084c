/*
 * Loads the game's catalogue data from child components and a bundled JSON resource, and answers
 * lookups over it. Initialize runs from Awake and again from the Vehicles and DepotMods getters
 * whenever their arrays are empty. It gathers VehicleProperties and DepotProperties components,
 * builds an ID-to-index map for vehicles, and parses fire objects into a number-keyed map plus
 * three category lists. Item queries search depot mods first, then each vehicle's paints, wheels,
 * upgrades, pumps and the accessories on its prefab's VehicleInputManager. The Data property saves
 * and restores vehicle state and an opaque fire-object dictionary, while FireObjectData holds one
 * fire object's fixed layout and its changing fire state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameDataProperties : MonoBehaviour {

    //
    // Vehicles
    //
    VehicleProperties[] _vehicles;
    /// <summary>
    /// Maps a vehicle ID to its index in _vehicles; it is sized to the vehicle count plus one, so
    /// IDs must lie between 0 and that count.
    /// </summary>
    int[] _vehicleidmap;

    //
    // DepotMods
    //
    DepotProperties[] _depotmods;

    //
    // FireObjects
    //
    IDictionary _foddata;
    /// <summary>
    /// Every parsed fire object keyed by its number; the three category lists below hold the same
    /// instances, not copies made here.
    /// </summary>
    Dictionary<int, FireObjectData> _fodmap = new Dictionary<int, FireObjectData>();
    BetterList<FireObjectData> _cat1fod = new BetterList<FireObjectData>();
    BetterList<FireObjectData> _cat2fod = new BetterList<FireObjectData>();
    BetterList<FireObjectData> _cat3fod = new BetterList<FireObjectData>();

    /// <summary>
    /// Rebuilds all lookup data from the current children and the resource; the vehicle and depot
    /// arrays are replaced, not merged.
    /// </summary>
    public void Initialize(){
        _vehicles = GetComponentsInChildren<VehicleProperties>();
        // Example: three vehicles with IDs 1, 2 and 3 give a map of length 4 with map[1]=0,
        // map[2]=1 and map[3]=2; slots for IDs that no vehicle has stay 0, so they point at the
        // first vehicle.
        _vehicleidmap = new int[_vehicles.Length + 1];
        for (int i = 0; i < _vehicles.Length; i++){
            _vehicles[i].DataIdx = i;
            _vehicleidmap[_vehicles[i].ID] = i;
        }

        _depotmods = GetComponentsInChildren<DepotProperties>();

        string key = "FESData.json";
        // Resources.Load takes a path without extension, so everything from the last dot on is cut
        // off.
        key = key.Substring(0, key.LastIndexOf("."));

        TextAsset asset = Resources.Load(key) as TextAsset;
        string fodjson = asset.text;
        // Clearing first lets Initialize run more than once; without it a second run would throw
        // on duplicate keys in _fodmap.Add and double the category lists.
        _fodmap.Clear();
        _cat1fod.Clear();
        _cat2fod.Clear();
        _cat3fod.Clear();
        // The JSON top level is an object whose keys are fire-object numbers as strings and whose
        // values are arrays in the layout FireObjectData's constructor reads; int.Parse throws on
        // a non-numeric key.
        IDictionary lst = MiniJSONSS.Json.Deserialize(fodjson) as IDictionary;
        foreach (string num in lst.Keys) {
            IList objlst = lst[num] as IList;
            int nr = int.Parse(num);
            FireObjectData fod = new FireObjectData(nr, objlst);
            _fodmap.Add(nr, fod);
            if (fod.Category == 1) {
                _cat1fod.Add(fod);
            }
            if (fod.Category == 2) {
                _cat2fod.Add(fod);
            }
            // Category 4 fills the third list; objects of any category other than 1, 2 or 4 are
            // reachable only through GetFireObjectDataNum.
            if (fod.Category == 4) {
                _cat3fod.Add(fod);
            }
        }
    }
    
    
    // Spents
    public FireObjectData GetFireObjectData(FireCategory cat) {
        // Picks a uniformly random fire object from the list for the category; the int overload of
        // Random.Range excludes its maximum, so the index stays below Count. Categories other than
        // the three tested here fall back to the simple list.
        if (cat == FireCategory.eSimple) {
            return _cat1fod[UnityEngine.Random.Range(0, _cat1fod.Count)];
        }
        if (cat == FireCategory.eNormal) {
            return _cat2fod[UnityEngine.Random.Range(0, _cat2fod.Count)];
        }
        if (cat == FireCategory.eDifficult) {
            return _cat3fod[UnityEngine.Random.Range(0, _cat3fod.Count)];
        }
        return _cat1fod[UnityEngine.Random.Range(0, _cat1fod.Count)];
    }
    
    /// <summary>
    /// Returns null rather than throwing when no fire object has that number.
    /// </summary>
    public FireObjectData GetFireObjectDataNum(int num){
        if (_fodmap.ContainsKey(num)){
            return _fodmap[num];
        }
        return null;
    }

    // Gets
    public VehicleProperties[] Vehicles {
        get {
            // An empty array triggers Initialize just as null does, and that call also reloads the
            // fire data and the depot mods.
            if (_vehicles == null || _vehicles.Length == 0){
                Initialize();
            }

            return _vehicles;
        }
    }
    
    /// <summary>
    /// Reads _vehicles directly rather than through Vehicles, so Initialize must already have run;
    /// negative IDs return null and IDs above the vehicle count throw.
    /// </summary>
    public VehicleProperties GetVehicle(int id) {
        if (id < 0){
            return null;
        }
        return _vehicles[_vehicleidmap[id]];
    }
    
    public DepotProperties[] DepotMods {
        get {
            if (_depotmods == null || _depotmods.Length == 0){
                Initialize();
            }

            return _depotmods;
        }
    }

    
    /// <summary>
    /// Linear search that returns the first depot mod with that ID, or null.
    /// </summary>
    public DepotProperties GetDepotMod(int id) {
        foreach (DepotProperties item in DepotMods) {
            if (item.ID == id){
                return item;
            }
        }
        return null;
    }
    
    public IDictionary FodData {
        get {return _foddata;}
        set {_foddata = value;}
    }

    // Serialize
    public object Data {
        // Builds a save dictionary with a "Vehicles" list and, only when fire-object data is set
        // and non-empty, an "FOD" entry.
        get {
            Dictionary<string, object> dict = new Dictionary<string, object> ();

            // Vehicles
            List<object> vehicles = new List<object>();

            foreach(VehicleProperties item in Vehicles) {
                object o = item.Data;

                IDictionary dd = o as IDictionary;
                // A vehicle is saved only when its Data dictionary has more than one key; a
                // vehicle whose data has a single key is left out of the list.
                if (dd.Keys.Count > 1){
                    vehicles.Add(o);
                }
            }
            dict.Add("Vehicles", vehicles);

            if (_foddata != null && _foddata.Count > 0) {
                dict.Add("FOD", _foddata);
            }

            return dict;
        }

        set {
            // Expects a Dictionary<string, object> with a "Vehicles" list; each entry's "id" goes
            // through _vehicleidmap to find the vehicle that receives the entry.
            Dictionary<string, object> dict = value as Dictionary<string, object> ;

            IList vehicles = dict["Vehicles"] as IList;
            foreach(object vitem in vehicles) {
                IDictionary vdict = vitem as IDictionary;
                int vehicleid = SSTools.GetDictInt("id", vdict);
                Vehicles[_vehicleidmap[vehicleid]].Data = vitem;
            }

            // "FOD" is optional; when it is absent, _foddata keeps whatever it held before.
            if (dict.ContainsKey("FOD")){
                _foddata = dict["FOD"] as IDictionary;
            }
        }
    }

    /// <summary>
    /// Resets to 0 any active paint, wheel, pump or accessory that the local player does not hold,
    /// and returns true if at least one selection was changed.
    /// </summary>
    public bool UpdateActiveItems(){
        LocalPlayer local = LocalPlayer.Instance();
        bool ret = false;
        foreach(VehicleProperties item in Vehicles) {
            if (!local.IsItem(item.ActivePaint)){
                item.ActivePaint = 0;
                ret = true;
            }
            if (!local.IsItem(item.ActiveWheel)){
                item.ActiveWheel = 0;
                ret = true;
            }
            if (!local.IsItem(item.ActivePump)){
                item.ActivePump = 0;
                ret = true;
            }
            // The loop index is cast to AccessoryType, so accessory slots are addressed by enum
            // values 0 up to Accessories.Length minus 1.
            for(int ai = 0; ai < item.Accessories.Length; ai++) {
                if (!local.IsItem(item.GetAccessory((AccessoryType)ai))){
                    item.SetAccessory((AccessoryType)ai, 0);
                    ret = true;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Search order is depot mods, then for each vehicle its paints, wheels, upgrades, pumps and
    /// prefab accessories; the first ID match wins, and 0 comes back when nothing matches, the same
    /// as for an item priced 0.
    /// </summary>
    public int GetItemPrice(int id) {
        VehicleInputManager vctrl;

        foreach (DepotProperties item in DepotMods) {
            if (item.ID == id){
                return item.Price;
            }
        }
        foreach (VehicleProperties item in Vehicles) {
            foreach (PaintProperties pitem in item.Paints) {
                if (pitem.ID == id){
                    return pitem.Price;
                }
            }
            foreach (WheelProperties pitem in item.Wheels) {
                if (pitem.ID == id){
                    return pitem.Price;
                }
            }
            foreach (UpgradeProperties pitem in item.Upgrades) {
                if (pitem.ID == id){
                    return pitem.Price;
                }
            }
            foreach (PumpProperties pitem in item.Pumps) {
                if (pitem.ID == id){
                    return pitem.Price;
                }
            }
            // Accessories are read from the VehicleInputManager on the vehicle's prefab, so every
            // Prefab must carry that component.
            vctrl = item.Prefab.GetComponent<VehicleInputManager>();
            foreach (AccessoryProperties pitem in vctrl.Accessories) {
                if (pitem.ID == id){
                    return pitem.Price;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// A vehicle counts when the global fires total reaches its UnlockValue and funds cover its
    /// Price, whether owned or not; parts count only on owned vehicles and are unlocked by that
    /// vehicle's own Fires.
    /// </summary>
    public int AvailableItemCount(int funds, int fires) {
        VehicleInputManager vctrl;
        int count = 0;

        foreach (VehicleProperties item in Vehicles) {
            if (item.UnlockValue <= fires && item.Price <= funds){
                count++;
            }

            if (!item.Owned) continue;

            foreach (PaintProperties pitem in item.Paints) {
                // Example: with funds 500 on an owned vehicle whose Fires is 4, a paint with
                // UnlockValue 3 and Price 200 counts, while one with UnlockValue 5 does not.
                if (pitem.UnlockValue <= item.Fires && pitem.Price <= funds){
                    count++;
                }
            }
            foreach (WheelProperties pitem in item.Wheels) {
                if (pitem.UnlockValue <= item.Fires && pitem.Price <= funds){
                    count++;
                }
            }
            foreach (UpgradeProperties pitem in item.Upgrades) {
                if (pitem.UnlockValue <= item.Fires && pitem.Price <= funds){
                    count++;
                }
            }
            foreach (PumpProperties pitem in item.Pumps) {
                if (pitem.UnlockValue <= item.Fires && pitem.Price <= funds){
                    count++;
                }
            }

            vctrl = item.Prefab.GetComponent<VehicleInputManager>();
            foreach (AccessoryProperties pitem in vctrl.Accessories) {
                if (pitem.UnlockValue <= item.Fires && pitem.Price <= funds){
                    count++;
                }
            }
        }

        return count;
    }
    
    /// <summary>
    /// Same search order as GetItemPrice but returns the matching object itself, or null; vehicles
    /// themselves are not matched by ID here.
    /// </summary>
    public object GetItem(int id) {
        VehicleInputManager vctrl;

        foreach (DepotProperties item in DepotMods) {
            if (item.ID == id){
                return item;
            }
        }
        foreach (VehicleProperties item in Vehicles) {
            foreach (PaintProperties pitem in item.Paints) {
                if (pitem.ID == id){
                    return pitem;
                }
            }
            foreach (WheelProperties pitem in item.Wheels) {
                if (pitem.ID == id){
                    return pitem;
                }
            }
            foreach (UpgradeProperties pitem in item.Upgrades) {
                if (pitem.ID == id){
                    return pitem;
                }
            }
            foreach (PumpProperties pitem in item.Pumps) {
                if (pitem.ID == id){
                    return pitem;
                }
            }
            vctrl = item.Prefab.GetComponent<VehicleInputManager>();
            foreach (AccessoryProperties pitem in vctrl.Accessories) {
                if (pitem.ID == id){
                    return pitem;
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Keeps this object across scene loads, so the instance that GameManager.GameData finds by
    /// name survives scene changes.
    /// </summary>
    void Awake() {
        DontDestroyOnLoad(gameObject);
        Initialize();
    }

    /// <summary>
    /// Marks every vehicle whose IAPId matches as owned and adds every matching part to the
    /// player's items; there is no early exit, so one purchase ID can unlock several entries.
    /// </summary>
    public void UnlockLocalIap(string id, LocalPlayer local){
        VehicleInputManager vctrl;
        foreach (VehicleProperties item in Vehicles) {
            if (item.IAPId == id){
                item.Owned = true;
            }
            foreach (PaintProperties pitem in item.Paints) {
                if (pitem.IAPId == id){
                    local.AddItem(pitem.ID);
                }
            }
            foreach (UpgradeProperties pitem in item.Upgrades) {
                if (pitem.IAPId == id){
                    local.AddItem(pitem.ID);
                }
            }
            foreach (WheelProperties pitem in item.Wheels) {
                if (pitem.IAPId == id){
                    local.AddItem(pitem.ID);
                }
            }
            foreach (PumpProperties pitem in item.Pumps) {
                if (pitem.IAPId == id){
                    local.AddItem(pitem.ID);
                }
            }
            vctrl = item.Prefab.GetComponent<VehicleInputManager>();
            foreach (AccessoryProperties pitem in vctrl.Accessories) {
                if (pitem.IAPId == id){
                    local.AddItem(pitem.ID);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of UnlockLocalIap: clears ownership of matching vehicles and removes each matching
    /// part from the player's items.
    /// </summary>
    public void LockLocalIap(string id, LocalPlayer local){
        VehicleInputManager vctrl;
        foreach (VehicleProperties item in Vehicles) {
            if (item.IAPId == id){
                item.Owned = false;
            }
            foreach (PaintProperties pitem in item.Paints) {
                if (pitem.IAPId == id){
                    local.RemoveItem(pitem.ID);
                }
            }
            foreach (UpgradeProperties pitem in item.Upgrades) {
                if (pitem.IAPId == id){
                    local.RemoveItem(pitem.ID);
                }
            }
            foreach (WheelProperties pitem in item.Wheels) {
                if (pitem.IAPId == id){
                    local.RemoveItem(pitem.ID);
                }
            }
            foreach (PumpProperties pitem in item.Pumps) {
                if (pitem.IAPId == id){
                    local.RemoveItem(pitem.ID);
                }
            }
            vctrl = item.Prefab.GetComponent<VehicleInputManager>();
            foreach (AccessoryProperties pitem in vctrl.Accessories) {
                if (pitem.IAPId == id){
                    local.RemoveItem(pitem.ID);
                }
            }
        }
    }
}

/// <summary>
/// One fire object: fixed data from its JSON list plus its current fire, reset and level-of-detail
/// state.
/// </summary>
public class FireObjectData {
    public int Number;
    public string Name;
    public string Key;
    public int Category;
    public IWDirection AccessFrom;
    int _resettime;
    int _firetime;
    int _extime;
    int _lod;
    int _x;
    int _y;
    int _maxlod;
    float _waterused;
    int _lastgpsdistance;

    /// <summary>
    /// The list layout is [0] key in "X_Y" form, [1] category, [2] name, [3] maximum LOD and an
    /// optional [4] with direction flags.
    /// </summary>
    public FireObjectData(int nr, IList lst) {
        string key = lst[0] as string;
        Number = nr;
        Name = lst[2] as string;
        Key = key;
        Category = Convert.ToInt32(lst[1]);
        _maxlod = Convert.ToInt32(lst[3]);
        if (lst.Count > 4){
            AccessFrom = (IWDirection)Convert.ToInt32(lst[4]);
        }
        // A missing or zero direction value means the object can be reached from all four sides.
        if (AccessFrom == 0) {
            AccessFrom = IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast;
        }
        // The key is split at its first underscore, so "12_34" gives X 12 and Y 34; a key without
        // an underscore or with non-numeric parts throws here.
        int idx = key.IndexOf("_");
        _x = int.Parse(key.Substring(0, idx));
        _y = int.Parse(key.Substring(idx+1));
    }

    /// <summary>
    /// Writes only the changing state as [Number, reset time, fire time, LOD]; extinguish time and
    /// water used are not included.
    /// </summary>
    public object Serialize() {
        List<object> lst = new List<object>();
        lst.Add(Number);
        lst.Add(_resettime);
        lst.Add(_firetime);
        lst.Add(_lod);
        return lst;
    }

    /// <summary>
    /// Reads indices 1 to 3 in the order Serialize writes them; index 0, the number, is not checked
    /// against this object.
    /// </summary>
    public void Deserialize(IList lst) {
        _resettime = Convert.ToInt32(lst[1]);
        _firetime = Convert.ToInt32(lst[2]);
        _lod = Convert.ToInt32(lst[3]);
    }

    /// <summary>
    /// Returns the fire state to idle while keeping the fixed fields and LastGPSDistance.
    /// </summary>
    public void Reset() {
        _firetime = 0;
        _resettime = 0;
        _lod = 0;
        _extime = 0;
        _waterused = 0;
    }

    public int MaxLod {
        get {return _maxlod;}
    }

    public int LastGPSDistance {
        get { return _lastgpsdistance; }
        set { _lastgpsdistance = value; }
    }

    public int X {
        get {return _x;}
    }
    public int Y {
        get {return _y;}
    }

    public int FireTime {
        get {return _firetime;}
        set {_firetime = value;}
    }

    public int ExtinguishTime {
        get {return _extime;}
        set {_extime = value;}
    }
    
    public int ResetTime {
        get {return _resettime;}
        set {_resettime = value;}
    }
    
    public int FireLod {
        get {return _lod;}
        set {_lod = value;}
    }

    /// <summary>
    /// Example: fire time 0 with reset time 30 counts as burned, while fire time 0 with reset time
    /// 0 is what IsAvailable reports as available.
    /// </summary>
    public bool Burned {
        get {return _firetime == 0 && _resettime != 0;}
    }
    
    public bool IsAvailable() {
        return _resettime == 0 && _firetime == 0;
    }

    public float WaterUsed {
        get { return _waterused; }
        set { _waterused = value; }
    }
}

/*
 * Builds the starting layout when the start button is pressed. It places the locomotive and tender
 * at a random engine location, then spawns the chosen number of cars at random spots. Awake copies
 * Global's car-location arrays into per-type lists, and DoType removes each spot it takes so no
 * spot is handed out twice. Each car gets a prefab, the next unused material of its type, a number
 * parsed from that material's name, and a destination at another station, shown in its carOrder
 * text. Global.Engine and Global.Car are filled here for TrainScript.AssembleTrain and other
 * scripts to read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainMasterScript : MonoBehaviour
{
    public GameObject Loco;
    public GameObject LocoFrontCoupler;
    public GameObject Tender;
    public GameObject TenderRearCoupler;
    public GameObject BoxPrefab;
    public GameObject FlatPrefab;
    public GameObject StockPrefab;
    public GameObject GondolaPrefab;
    public GameObject CombinePrefab;
    /// <summary>
    /// Each material array is sized to its type's cap, and materials are handed out in order, one
    /// per car, by the matching number...Material counter.
    /// </summary>
    public Material[] boxMaterial = new Material[MAX_BOXES];
    public Material[] flatMaterial = new Material[MAX_FLATS];
    public Material[] gondolaMaterial = new Material[MAX_GONDOLAS];
    public Material[] stockMaterial = new Material[MAX_STOCKS];
    public Material[] combineMaterial = new Material[MAX_COMBINES];
    private int numberBoxMaterial;
    private int numberFlatMaterial;
    private int numberGondolaMaterial; 
    private int numberStockMaterial;
    private int numberCombineMaterial;

    private const int MAX_BOXES = 4; 
    private const int MAX_FLATS = 4; 
    private const int MAX_GONDOLAS = 3; 
    private const int MAX_STOCKS = 3;   // Stock and Caboose 
    private const int MAX_COMBINES = 1;
    private int numberBoxesPicked;
    private int numberFlatsPicked;
    private int numberGondolasPicked;
    private int numberStocksPicked;
    private int numberCombinesPicked;
    /// <summary>
    /// Fifteen entries: four BOX, four FLAT, three GONDOLA, three STOCK and one COMBINE, matching
    /// the MAX_ caps. CreateTrain removes each entry it draws, so no type is drawn more often than
    /// it appears here.
    /// </summary>
    private List<Global.enumCarType> carTypePick = new List<Global.enumCarType>(){ Global.enumCarType.BOX, Global.enumCarType.BOX, 
                        Global.enumCarType.BOX, Global.enumCarType.BOX, Global.enumCarType.FLAT, Global.enumCarType.FLAT, Global.enumCarType.FLAT,
                        Global.enumCarType.FLAT, Global.enumCarType.GONDOLA, Global.enumCarType.GONDOLA, Global.enumCarType.GONDOLA, Global.enumCarType.STOCK, 
                        Global.enumCarType.STOCK, Global.enumCarType.STOCK, Global.enumCarType.COMBINE};
    /// <summary>
    /// Working copies of Global's location arrays; removing taken spots from these lists leaves the
    /// arrays themselves unchanged.
    /// </summary>
    private List <Global.strucCarLocations> boxLocations = new List<Global.strucCarLocations>();
    private List <Global.strucCarLocations> flatLocations = new List<Global.strucCarLocations>();
    private List <Global.strucCarLocations> gondolaLocations = new List<Global.strucCarLocations>();
    private List <Global.strucCarLocations> stockLocations = new List<Global.strucCarLocations>();
    private List <Global.strucCarLocations> combineLocations = new List<Global.strucCarLocations>();
    /// <summary>
    /// One Text per car slot, indexed by iCar, showing that car's order.
    /// </summary>
    public Text[] carOrder = new Text[Global.MAX_CARS];
    public Dropdown dropdown;
    private MovementScript MS;

    void Awake()
    {
        // Get ref to movement script 
        MS = FindObjectOfType<MovementScript>();
        // Create Lists 
        Global.InitializeEngineLocations ();
        // The location arrays must be filled before they are copied into the lists below.
        Global.InitializeCarLocations();

        for (int i = 0; i < Global.BoxCL.Length; i++)
        {
            boxLocations.Add(Global.BoxCL[i]);
        }
        for (int i = 0; i < Global.FlatCL.Length; i++)
        {
            flatLocations.Add(Global.FlatCL[i]);
        }
        for (int i = 0; i < Global.GondolaCL.Length; i++)
        {
            gondolaLocations.Add(Global.GondolaCL[i]);
        }
        for (int i = 0; i < Global.StockCL.Length; i++)
        {
            stockLocations.Add(Global.StockCL[i]);
        }
        for (int i = 0; i < Global.CombineCL.Length; i++)
        {
            combineLocations.Add(Global.CombineCL[i]);
        }
    }

    /// <summary>
    /// Start: takes the number of cars chosen in the dropdown (3 to 6), builds the train and lets
    /// the game run.
    /// </summary>
    public void StartButtonPressed()
    {
        // Dropdown index 0 maps to Global.MIN_CARS, and each later index adds one car.
        Global.nCars = Global.MIN_CARS + dropdown.value;
        // Order matters: CreateTrain fills Global.Engine and Global.Car before AssembleTrain reads
        // their couplers. DoNotRun is cleared last, so scripts that return early while it is set
        // only start once the train exists.
        CreateTrain();
        FindObjectOfType<TrainScript>().AssembleTrain();
        Global.DoNotRun = false;
    }

    public void CreateTrain()
    {
        // Select train starting point index 
        int locationIndex;
        // In testing the start is limited to the two entries for the test station: KEELER gives
        // index 0 or 1, LAWS 2 or 3, and any other station 4 or 5, since the int Random.Range
        // excludes its upper bound.
        if (Global.TESTING)
        {
            if (Global.testStation == Global.enumStation.KEELER)
            {
                locationIndex = Random.Range(0, 2);
            }
            else if (Global.testStation == Global.enumStation.LAWS)
            {
                locationIndex = Random.Range(2, 4);
            }
            else
            {
                locationIndex = Random.Range(4, 6);
            }
        }
        else 
        {
            locationIndex = Random.Range(0, Global.engineLocations.Length);
        }
        Global.structEngineLocation sl = Global.engineLocations[locationIndex];
        Global.Engine.loco = Loco;
        Global.Engine.locoRB = Loco.GetComponent<Rigidbody>();
        // Rigidbody.centerOfMass is in local space, so this puts it 0.7 units above the body's
        // origin; cars get the same value in DoType.
        Global.Engine.locoRB.centerOfMass = new Vector3(0, 0.7f, 0);
        Global.Engine.loco.transform.position = sl.locoLocation;
        Global.Engine.loco.transform.rotation = Quaternion.Euler(0, sl.Yangle, 0);

        Global.Engine.CCsouth = sl.south;
        Global.Engine.forward = sl.forward;
        Global.Engine.southCoupler = LocoFrontCoupler;
        Global.Engine.SCS = LocoFrontCoupler.GetComponent<CouplerScript>();
        // Cars use indices 0 to nCars-1, so nCars marks both engine couplers as the engine's;
        // AssembleTrain uses the same value as the engine's index.
        Global.Engine.SCS.index = Global.nCars;
        Global.Engine.SCS.south = true;
        Global.Engine.tender = Tender;
        Global.Engine.tenderRB = Tender.GetComponent<Rigidbody>();
        Global.Engine.tenderRB.centerOfMass = new Vector3(0, 0.7f, 0);
        Global.Engine.tender.transform.position = sl.tenderLocation;
        Global.Engine.tender.transform.rotation = Quaternion.Euler(0, sl.Yangle, 0);

        Global.Engine.northCoupler = TenderRearCoupler;
        Global.Engine.NCS = TenderRearCoupler.GetComponent<CouplerScript>();
        Global.Engine.NCS.index = Global.nCars;
        Global.Engine.NCS.south = false;

        Global.tenderJoint = Global.Engine.tender.GetComponent<ConfigurableJoint>();
        // Left-multiplying by a 180 degree yaw turns loco and tender in world space, so a Yangle
        // of 90 ends at 270. Global.TurnEngine is then called for the new facing.
        if (Global.Engine.CCsouth == false)
        {
            // Puts the engine into CCsouth orientation if needed. 
            Quaternion newEngineRotation = Quaternion.AngleAxis(180, Vector3.up);
            Global.Engine.loco.transform.rotation = newEngineRotation * Global.Engine.loco.transform.rotation;
            Global.Engine.tender.transform.rotation = newEngineRotation * Global.Engine.tender.transform.rotation;
            Global.TurnEngine();
        }

        // Set camera angle
        FollowScript follow = FindObjectOfType<FollowScript>();
        follow.SetAngle (sl.viewAngle);

        // Called only after Engine.forward has been set above.
        MS.SetForward();

        // Create cars
        Global.Car = new Global.classCar[Global.nCars];
        int iCar = 0;
        int pickListIndex = 0;
        // iCar advances only inside DoType, through its ref parameter, so the loop ends once nCars
        // cars are built; each pass removes one pick-list entry.
        while (iCar < Global.nCars)
        {
            pickListIndex = Random.Range (0, carTypePick.Count);
            Global.enumCarType type = carTypePick[pickListIndex];
            carTypePick.RemoveAt(pickListIndex);
            switch (type) 
            {
                case Global.enumCarType.BOX:
                    if (numberBoxesPicked < MAX_BOXES)
                    {
                        DoType(boxLocations, ref iCar, BoxPrefab, Global.enumCarType.BOX, boxMaterial, ref numberBoxMaterial);
                    }
                    break;
                case Global.enumCarType.FLAT:
                    if (numberFlatsPicked < MAX_FLATS)
                    {
                        DoType(flatLocations, ref iCar, FlatPrefab, Global.enumCarType.FLAT, flatMaterial, ref numberFlatMaterial);
                    }
                    break;
                case Global.enumCarType.GONDOLA:
                    if (numberGondolasPicked < MAX_GONDOLAS)
                    {
                        DoType(gondolaLocations, ref iCar, GondolaPrefab, Global.enumCarType.GONDOLA, gondolaMaterial, ref numberGondolaMaterial);
                    }
                    break;
                case Global.enumCarType.STOCK:
                    if (numberStocksPicked < MAX_STOCKS)
                    {
                        DoType(stockLocations, ref iCar, StockPrefab, Global.enumCarType.STOCK, stockMaterial, ref numberStockMaterial);
                    }
                    break;
                case Global.enumCarType.COMBINE:
                    if (numberCombinesPicked < MAX_COMBINES)
                    {
                        DoType(combineLocations, ref iCar, CombinePrefab, Global.enumCarType.COMBINE, combineMaterial, ref numberCombineMaterial);
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// loc is the caller's per-type list and persists across calls, so spots taken here stay taken
    /// for later cars of that type. nmat is the type's material counter, advanced by one per car.
    /// </summary>
    private void DoType(List <Global.strucCarLocations> loc, ref int iCar, GameObject prefab, Global.enumCarType type, Material[] mat, ref int nmat)
    {
        int randomIndex;
        Global.strucCarLocations cl;
        if (Global.TESTING)
        {
            // In testing the start spot comes from Global and is not removed from loc.
            cl = Global.GetTestingCarLocation();
        }
        else
        {
            // The int overload of Random.Range excludes the upper bound, so every entry can be drawn.
            randomIndex = Random.Range(0, loc.Count);
            cl = loc[randomIndex];
            loc.RemoveAt(randomIndex);                     // Remove - its taken. 
        }
        // Build classCar and get essential elements 
        Global.Car[iCar] = new Global.classCar();
        Global.Car[iCar].car = Instantiate (prefab, cl.position, Quaternion.Euler(0, cl.Yangle, 0));
        Global.Car[iCar].script = Global.Car[iCar].car.GetComponent<CarScript>();
        Global.Car[iCar].type = type;
        Global.Car[iCar].mat = mat[nmat];
        nmat += 1;
        Global.Car[iCar].number = GetCarNumber(Global.Car[iCar].mat.name);
        Global.Car[iCar].car.GetComponentInChildren<MeshRenderer>().material = Global.Car[iCar].mat;
        Global.Car[iCar].rb = Global.Car[iCar].car.GetComponent<Rigidbody>();
        Global.Car[iCar].rb.centerOfMass = new Vector3(0, 0.7f, 0);
        // Every new car starts with south set, which CalculateCarCouplerPositions uses to add,
        // rather than subtract, the coupler offsets.
        Global.Car[iCar].south = true;
        Global.Car[iCar].located = false;
        Global.Car[iCar].southCoupler = Global.Car[iCar].script.couplerSouth;
        Global.Car[iCar].SCS = Global.Car[iCar].southCoupler.GetComponent<CouplerScript>();
        // Index iCar lets AssembleTrain map a coupler's indexOther back to this Global.Car entry.
        Global.Car[iCar].SCS.index = iCar;
        Global.Car[iCar].SCS.south = true;
        Global.Car[iCar].northCoupler = Global.Car[iCar].script.couplerNorth;
        Global.Car[iCar].NCS = Global.Car[iCar].northCoupler.GetComponent<CouplerScript>();
        Global.Car[iCar].NCS.index = iCar;
        Global.Car[iCar].NCS.south = false;

        // Select a station to end up.
        Global.strucCarLocations EndCL;
        bool otherStation = false;
        // Draws spots from the same type's list until one lies at a station other than the
        // start's, so a car's destination always differs from where it begins.
        do
        {
            randomIndex = Random.Range(0, loc.Count);
            EndCL = loc[randomIndex];
            if (EndCL.station != cl.station)
            {
                otherStation = true;
            }
        } while (otherStation == false);
        // Removing the destination spot keeps later cars of this type from being sent to it.
        loc.RemoveAt(randomIndex);                     // Remove - its taken. 
        // The order reads type, number, "to" and station, built from Global's name lookups.
        string sCarOrder = Global.GetCarType(Global.Car[iCar].type) + " " + Global.Car[iCar].number.ToString() + " to " + Global.GetStation(EndCL.station);
        Global.Car[iCar].carOrder = sCarOrder;
        Global.Car[iCar].carOrderText = carOrder[iCar];
        Global.Car[iCar].carOrderText.text = sCarOrder;
        Global.Car[iCar].station = EndCL.station;
        Global.GetCorrectLocations(iCar);    // Gets correct control point and triggers 
        Global.Car[iCar].located = false;
        // Advances the caller's counter through ref, so the next car goes into the next Global.Car
        // slot and carOrder text.
        iCar += 1;
    }
    /// <summary>
    /// Takes the last three characters as the number, so a name ending in "042" gives 42. int.Parse
    /// throws if they are not digits, and Substring throws if the name has fewer than three
    /// characters.
    /// </summary>
    private int GetCarNumber(string name)
    {
        return int.Parse(name.Substring(name.Length-3));
    }
}

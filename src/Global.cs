/*
 * Holds the game's shared static state: the engine, the car roster, the assembled train list and
 * the per-station tables of spawn positions, plus the constants that set every object's height on
 * the rails. InitializeEngineLocations and InitializeCarLocations fill the position tables.
 * GetCorrectLocations then copies, for one car, the entries that match its type and station, so
 * that car's type and station must be set first. TurnEngine and TurnCar swap coupler references so
 * south and north stay matched to the model after a turn, and GetStation maps a world X to a
 * station.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Global : MonoBehaviour
{
    /// <summary>
    /// MovementScript's Update and FixedUpdate return at once while this is true, so the loco gets
    /// no force and no speed readout until something clears it.
    /// </summary>
    public static bool DoNotRun = true;
    public static bool TESTING = false;
    /// <summary>
    /// Chooses which of the three X lists below GetTestingCarLocation reads from.
    /// </summary>
    public static enumStation testStation = enumStation.KEELER;
    /// <summary>
    /// Six slots spaced 14 units apart for each station; each call to GetTestingCarLocation uses
    /// the next one.
    /// </summary>
    public static List<float> keelerX = new List<float> { -600f, -586f, -572f, -558f, -544f, -530f };
    public static List<float> lawsX = new List<float> { 540f, 554f, 568f, 582f, 596f, 610f };
    public static List<float> minaX = new List<float> { 1580f, 1594f, 1608f, 1622f, 1636f, 1650f };
    /// <summary>
    /// One counter shared by all stations: it advances on every call whatever testStation is, so a
    /// seventh call reads past the six-entry lists and throws ArgumentOutOfRangeException.
    /// </summary>
    static int index = 0;

    /// <summary>
    /// A single reused struct; returning it gives the caller a copy, so later calls do not change
    /// results already handed out.
    /// </summary>
    static strucCarLocations carLoc;

    public static strucCarLocations GetTestingCarLocation()
    {
        carLoc.station = testStation;
        // Y puts the car on the rail top and Z stays 262 for every station; only X is replaced
        // below.
        carLoc.position = new Vector3(0f, RAIL_TOP_Y, 262f);
        carLoc.Yangle = 0f;
        if (testStation == enumStation.KEELER)
        {
            carLoc.position.x = keelerX[index];
        }
        else if (testStation == enumStation.LAWS)
        {
            carLoc.position.x = lawsX[index];
        }
        else
        {
            carLoc.position.x = minaX[index];
        }
        // With KEELER, the first call returns x = -600 and the second returns x = -586.
        index++;
        return carLoc;
    }

    #region Constants
    public const float TERRAIN_BASE_Y = 10f;
    public const float TRACK_HEIGHT = 0.275f;
    /// <summary>
    /// 10 + 0.275 = 10.275, the Y used here for every loco, tender and car position.
    /// </summary>
    public const float RAIL_TOP_Y = TERRAIN_BASE_Y + TRACK_HEIGHT;
    public const float TRACK_GUIDE_COLLIDER_CENTER = 0.45f;
    public const float CAR_GUIDE_COLLIDER_CENTER = 0.50f;
    /// <summary>
    /// MovementScript adds this to the loco's position to get the point where it applies throttle
    /// and brake force.
    /// </summary>
    public const float FORCE_Y = 0.7f;
    #endregion

    #region Engine
    public static classEngine Engine = new classEngine();

    /// <summary>
    /// MovementScript rewrites this every physics step from the loco's X through GetStation(float).
    /// </summary>
    public static enumStation currentStation;
    public static ConfigurableJoint tenderJoint;
    public static Vector3 LocoHomebase = new Vector3(350f, RAIL_TOP_Y, 292.9f);
    /// <summary>
    /// Sits 6.7 units along X from LocoHomebase, which is the offset SetEngineLocation gives a
    /// south-facing engine at angle 0.
    /// </summary>
    public static Vector3 TenderHomebase = new Vector3(356.7f, RAIL_TOP_Y, 292.9f);
    /// <summary>
    /// Slots 0 to 5 are filled by InitializeEngineLocations, and all six use a view angle of 270.
    /// </summary>
    public static structEngineLocation[] engineLocations = new structEngineLocation[6];

    /// <summary>
    /// Swaps the coupler objects, then fetches their CouplerScripts again so SCS and NCS still
    /// match southCoupler and northCoupler. Both couplers must carry a CouplerScript. The forward
    /// flag is left unchanged.
    /// </summary>
    public static void TurnEngine()
    {
        GameObject temp = Engine.southCoupler;
        Engine.southCoupler = Engine.northCoupler;
        Engine.northCoupler = temp;
        Engine.SCS = Engine.southCoupler.GetComponent<CouplerScript>();
        Engine.NCS = Engine.northCoupler.GetComponent<CouplerScript>();
    }

    public static void InitializeEngineLocations()
    {
        SetEngineLocation(0, 
            new Vector3(-255f, RAIL_TOP_Y, 300.37f), 
            -12f, 
            false, false, 270);
        SetEngineLocation(1, 
            new Vector3(-275f, RAIL_TOP_Y, 296.08f), 
            -12f, 
            false, false, 270);
        //2 - home, south, forward
        SetEngineLocation(2,
            LocoHomebase, 
            0f, 
            true, true, 270);
        SetEngineLocation(3, 
            new Vector3(340f, RAIL_TOP_Y, 292.9f), 
            0f, 
            false, false, 270);
        SetEngineLocation(4, 
            new Vector3(1510f, RAIL_TOP_Y, 224.04f), 
            -12f, 
            false, true, 270);
        SetEngineLocation(5, 
            new Vector3(1525f, RAIL_TOP_Y, 227.03f), 
            -12f, 
            false, true, 270);
    }

    /// <summary>
    /// Stores the loco position as given and derives the tender position by rotating a fixed
    /// 6.7-unit X offset by Yangle about the vertical axis. The offset is +X when south and -X
    /// otherwise. Example: slot 2 with LocoHomebase, angle 0 and south true puts the tender at
    /// (356.7, 10.275, 292.9), which equals TenderHomebase.
    /// </summary>
    public static void SetEngineLocation(int i, Vector3 locoLoc, float Yangle, bool forward, bool south, float viewAngle)
    {
        engineLocations[i].locoLocation = locoLoc;
        Vector3 offset = Vector3.zero;
        if (south)
        {
            offset.x = 6.7f;
        }
        else
        {
            offset.x = -6.7f;
        }
        // Rotating the offset keeps the tender on the same line as a loco that sits at an angle,
        // such as the -12 degree slots.
        Quaternion q = Quaternion.AngleAxis(Yangle, Vector3.up);
        engineLocations[i].tenderLocation = locoLoc + q * offset;
        engineLocations[i].Yangle = Yangle;
        engineLocations[i].forward = forward;
        engineLocations[i].south = south;
        engineLocations[i].viewAngle = viewAngle;
    }

    #endregion

    #region Cars
    public const int nCAR_TYPES = 5;
    /// <summary>
    /// Starts empty, so it must be replaced with an array of nCars entries before any index is
    /// used.
    /// </summary>
    public static classCar[] Car = new classCar[0];
    public static int nCars;
    public const int MIN_CARS = 3;
    public const int MAX_CARS = 6;

    public enum enumCarType { BOX, FLAT, STOCK, GONDOLA, COMBINE };

    /// <summary>
    /// Does the same swap as TurnEngine for one car and also flips its south flag, so iCar must be
    /// a valid index into Car.
    /// </summary>
    public static void TurnCar(int iCar)
    {
        GameObject temp = Car[iCar].southCoupler;
        Car[iCar].southCoupler = Car[iCar].northCoupler;
        Car[iCar].northCoupler = temp;
        Car[iCar].SCS = Car[iCar].southCoupler.GetComponent<CouplerScript>();
        Car[iCar].NCS = Car[iCar].northCoupler.GetComponent<CouplerScript>();
        Car[iCar].south = !Car[iCar].south;
    }
    #endregion

    #region Train Locations

    /// <summary>
    /// Keeps the per-station counts that SetLocations relies on: Box and Flat have 3 entries at
    /// each station, Stock and Gondola have 2, and Combine has 1.
    /// </summary>
    public static void InitializeCarLocations()
    {
        SetCarLocation(BoxCL, 0, enumStation.KEELER, new Vector3(-550, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(BoxCL, 1, enumStation.KEELER, new Vector3(-536, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(BoxCL, 2, enumStation.KEELER, new Vector3(-522, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(BoxCL, 3, enumStation.LAWS, new Vector3(593, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(BoxCL, 4, enumStation.LAWS, new Vector3(579, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(BoxCL, 5, enumStation.LAWS, new Vector3(565, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(BoxCL, 6, enumStation.MINA, new Vector3(1488, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(BoxCL, 7, enumStation.MINA, new Vector3(1502, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(BoxCL, 8, enumStation.MINA, new Vector3(1516, RAIL_TOP_Y, 266), 0f);


        SetCarLocation(FlatCL, 0, enumStation.KEELER, new Vector3(-508, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(FlatCL, 1, enumStation.KEELER, new Vector3(-608, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(FlatCL, 2, enumStation.KEELER, new Vector3(-594, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(FlatCL, 3, enumStation.LAWS, new Vector3(548, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(FlatCL, 4, enumStation.LAWS, new Vector3(534, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(FlatCL, 5, enumStation.LAWS, new Vector3(520, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(FlatCL, 6, enumStation.MINA, new Vector3(1460, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(FlatCL, 7, enumStation.MINA, new Vector3(1568, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(FlatCL, 8, enumStation.MINA, new Vector3(1582, RAIL_TOP_Y, 266), 0f);

        SetCarLocation(GondolaCL, 0, enumStation.KEELER, new Vector3(-785, RAIL_TOP_Y, 262), 0f);
        SetCarLocation(GondolaCL, 1, enumStation.KEELER, new Vector3(-770, RAIL_TOP_Y, 262), 0f);
        SetCarLocation(GondolaCL, 2, enumStation.LAWS, new Vector3(534, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(GondolaCL, 3, enumStation.LAWS, new Vector3(548, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(GondolaCL, 4, enumStation.MINA, new Vector3(1586, RAIL_TOP_Y, 254), 0f);
        SetCarLocation(GondolaCL, 5, enumStation.MINA, new Vector3(1600, RAIL_TOP_Y, 254), 0f);

        SetCarLocation(StockCL, 0, enumStation.KEELER, new Vector3(-608, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(StockCL, 1, enumStation.KEELER, new Vector3(-622, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(StockCL, 2, enumStation.LAWS, new Vector3(659, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(StockCL, 3, enumStation.LAWS, new Vector3(645, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(StockCL, 4, enumStation.MINA, new Vector3(1465, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(StockCL, 5, enumStation.MINA, new Vector3(1479, RAIL_TOP_Y, 258), 0f);

        SetCarLocation(CombineCL, 0, enumStation.KEELER, new Vector3(-578, RAIL_TOP_Y, 258), 0f);
        SetCarLocation(CombineCL, 1, enumStation.LAWS, new Vector3(619, RAIL_TOP_Y, 266), 0f);
        SetCarLocation(CombineCL, 2, enumStation.MINA, new Vector3(1545, RAIL_TOP_Y, 266), 0f);
    }

    /// <summary>
    /// Writes through CL[i], so each change lands in the array element itself; i must stay below
    /// the array's length.
    /// </summary>
    static void SetCarLocation(strucCarLocations[] CL, int i, enumStation sta, Vector3 pos, float Yangle)
    {
        CL[i].station = sta;
        CL[i].position = pos;
        CL[i].Yangle = Yangle;
    }

    /// <summary>
    /// Replaces the car's location array, then fills it from the table for its type. Its station
    /// must already be set, because SetLocations filters on it.
    /// </summary>
    public static void GetCorrectLocations(int icar)
    {
        // Three slots is the largest per-station count in any table (Box and Flat), so
        // SetLocations cannot overflow it.
        Car[icar].location = new Vector3[3];
        switch (Car[icar].type)
        {
            case enumCarType.BOX:
                SetLocations(icar, BoxCL);
                break;
            case enumCarType.FLAT:
                SetLocations(icar, FlatCL);
                break;
            case enumCarType.STOCK:
                SetLocations(icar, StockCL);
                break;
            case enumCarType.GONDOLA:
                SetLocations(icar, GondolaCL);
                break;
            case enumCarType.COMBINE:
                SetLocations(icar, CombineCL);
                break;
        }
    }

    /// <summary>
    /// Walks the whole table in order and packs the entries for the car's station into the front of
    /// location. Example: a stock car at MINA gets StockCL[4] and StockCL[5], with x 1465 and 1479,
    /// and nlocations becomes 2.
    /// </summary>
    static void SetLocations(int icar, strucCarLocations[] CL)
    {
        int k = 0;
        for (int i = 0; i < CL.Length; i++)
        {
            if (CL[i].station == Car[icar].station)
            {
                Car[icar].location[k] = CL[i].position;
                k++;
            }
        }
        // Only the first nlocations entries of location are valid; any other slots stay at
        // Vector3.zero.
        Car[icar].nlocations = k;
    }

    /// <summary>
    /// A loco at X = 1000 maps to LAWS. X = 0 also maps to LAWS, since only negative values map to
    /// KEELER.
    /// </summary>
    public static enumStation GetStation(float X)
    {
        //values were established by looking in the level data
        if (X < 0)
        {
            return enumStation.KEELER;
        }
        else if (X > 1024f)
        {
            return enumStation.MINA;
        }
        else
        {
            return enumStation.LAWS;
        }
    }

    public static string GetCarType(enumCarType type)
    {
        switch (type)
        {
            case enumCarType.BOX:
                return "Box Car";
            case enumCarType.FLAT:
                return "Flat Car";
            case enumCarType.STOCK:
                return "Stock Car";
            case enumCarType.GONDOLA:
                return "Gondola";
            case enumCarType.COMBINE:
                return "Combine";
        }
        // Reached only for values outside the five named types.
        return "";
    }

    public static string GetTrainItemType(enumTrainItemType type)
    {
        switch (type)
        {
            case enumTrainItemType.ENGINE:
                return "Engine";
            case enumTrainItemType.CAR:
                return "Car";
        }
        return "";
    }

    public static string GetStation(enumStation sta)
    {
        switch (sta)
        {
            case enumStation.KEELER:
                return "Keeler";
            case enumStation.LAWS:
                return "Laws";
            case enumStation.MINA:
                return "Mina";
        }
        return "";
    }

    #endregion

    #region Classes
    public enum enumStation { KEELER, LAWS, MINA };
    /// <summary>
    /// Loco, tender and their couplers, as used by TurnEngine and MovementScript.
    /// </summary>
    public class classEngine
    {
        public GameObject loco;
        public GameObject tender;

        public Rigidbody locoRB;
        public Rigidbody tenderRB;
        public GameObject southCoupler;
        public GameObject northCoupler;
        public CouplerScript SCS;
        public CouplerScript NCS;
        /// <summary>
        /// When true, MovementScript pushes the loco along -transform.right, and when false along
        /// transform.right.
        /// </summary>
        public bool forward;
        public bool CCsouth;
    }

    /// <summary>
    /// One car's scene objects, its coupler references and the spawn positions picked for it at its
    /// station.
    /// </summary>
    public class classCar
    {
        public GameObject car; //the actual car
        public CarScript script; //car script to monitor anything needed in the car
        public GameObject southCoupler;
        public GameObject northCoupler;
        public CouplerScript SCS;
        public CouplerScript NCS;
        public enumCarType type;
        public Material mat;
        public int number;
        public Rigidbody rb;
        /// <summary>
        /// TurnCar flips this each time the car's couplers are swapped.
        /// </summary>
        public bool south;
        public string carOrder;
        public Text carOrderText;
        public enumStation station;
        public Vector3[] location;
        public int nlocations; //how many locations are there for this type of car at the current station
        public bool located;
    }
    #endregion

    #region Train
    public enum enumTrainItemType { ENGINE, CAR };
    /// <summary>
    /// One entry in the Train list, holding either the engine or a car, with coupling state for
    /// each end. The constructor clears both ends to uncoupled at index 0.
    /// </summary>
    public class classTrainItem
    {
        public enumTrainItemType type;
        public classEngine engine;
        public classCar car;
        public classTrainItem(enumTrainItemType typ, classEngine eng, classCar kar)
        {
            type = typ;
            engine = eng;
            car = kar;
            southCouplerPos = Vector3.zero;
            south_isCoupled = false;
            south_index = 0;
            northCouplerPos = Vector3.zero;
            north_isCoupled = false;
            north_index = 0;
        }

        public Vector3 southCouplerPos;
        public bool south_isCoupled;
        public int south_index;

        public Vector3 northCouplerPos;
        public bool north_isCoupled;
        public int north_index;
    }

    /// <summary>
    /// One spawn slot; every table entry is set with Yangle 0.
    /// </summary>
    public struct strucCarLocations
    {
        public enumStation station;
        public Vector3 position;
        public float Yangle;
    }

    public struct structEngineLocation
    {
        public Vector3 locoLocation;
        public Vector3 tenderLocation;
        public float Yangle;
        public bool forward;
        public bool south;
        public float viewAngle;
    }

    #endregion
    /// <summary>
    /// Entries are ordered Keeler, Laws, Mina, which is the order SetLocations returns them in.
    /// </summary>
    public static strucCarLocations[] BoxCL = new strucCarLocations[9]; //box cars - 9 locations (3 per station)
    public static strucCarLocations[] FlatCL = new strucCarLocations[9]; //flat cars - 9 locations (3 per station)
    public static strucCarLocations[] StockCL = new strucCarLocations[6]; //stock cars - 6 locations (2 per station)
    public static strucCarLocations[] GondolaCL = new strucCarLocations[6]; //gondolas - 6 locations (2 per station)
    public static strucCarLocations[] CombineCL = new strucCarLocations[3]; //combines - 3 locations (1 per station)

    /// <summary>
    /// MovementScript indexes its eight-entry throttle and brake tables by Train.Count, so Train
    /// must hold at most seven items.
    /// </summary>
    public static List<classTrainItem> Train = new List<classTrainItem>();
    public static List<classTrainItem> Temp = new List<classTrainItem>();
}

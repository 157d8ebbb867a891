using System.Collections.Generic;
using UnityEngine;

// Creates Train: a List of every car indexed by the "iCar" (created when assembling 
// the cars at the start of the game) counting Loco and Tender, from the front "coupler"
// of the train (not the loco if the rear is selected). The list indexes each "head end"
// travel coupler by its car number. The position of the coupler is determined by a vector  
// to the coupler relative to a reference a positon, loco or car, which is moved in the same
// way as the main elements of each train element. 

// Other use:
// Get the order correct for Consist from the list of train "coupler" ends, referenced by car index. 
// Coupling  

public class TrainScript : MonoBehaviour
{
    /// <summary>
    /// Right-clicked couplers are handed to this component to start coupling.
    /// </summary>
    private CouplingScript couplingScript;

    void Awake()
    {
        couplingScript = GetComponent<CouplingScript>();
        // Train holds the sorted consist; Temp is only working space for AssembleTrain.
        Global.Train = new List<Global.classTrainItem>();
        Global.Temp = new List<Global.classTrainItem>();
    }

    void Update()
    {
        if (Global.DoNotRun)
        {
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only couplers within 40 units of the camera can be clicked.
            if (Physics.Raycast(ray, out RaycastHit hit, 40))
            {
                GameObject gameObject = hit.transform.gameObject;
                if (gameObject.tag == "Coupler")
                {
                    couplingScript.StartCoupling (gameObject);
                }
            }
        }
    }

    public void GetCouplerPositions()
    {
        for (int i = 0; i < Global.Train.Count; i++)
        {
            if (Global.Train[i].type == Global.enumTrainItemType.ENGINE)
            {
                CalculateEngineCouplerPositions(Global.Train[i]);
            }
            else 
            {
                CalculateCarCouplerPositions(Global.Train[i]);
            }
        }
    }

    /// <summary>
    /// Rebuilds Global.Train from the engine outward along both coupler chains, then orders it by
    /// the x of each item's south coupler, lowest first. The order is only meaningful while the
    /// track runs along x. The rebuilt train is printed.
    /// </summary>
    public void AssembleTrain()
    {
        Global.Temp.Clear();
        AddEngine();
        int lowest, i, next, from;
        CouplerScript onward;
        if (Global.Engine.SCS.isCoupled)
        {
            from = Global.nCars;
            next = Global.Engine.SCS.indexOther;
            AddCar(next);
            // Follows the chain from the engine's south coupler through each car's other end.
            onward = OnwardCoupler(next, from);
            while (onward.isCoupled)
            {
                from = next;
                next = onward.indexOther;
                AddCar(next);
                onward = OnwardCoupler(next, from);
            }
        }
        if (Global.Engine.NCS.isCoupled)
        {
            from = Global.nCars;
            next = Global.Engine.NCS.indexOther;
            AddCar(next);
            onward = OnwardCoupler(next, from);
            while (onward.isCoupled)
            {
                from = next;
                next = onward.indexOther;
                AddCar(next);
                onward = OnwardCoupler(next, from);
            }
        }

        // Train must then be sorted into the correct order. 
        lowest = 0;
        // AddEngine also placed the engine in Train, so Train is cleared here before the sorted
        // items are added; without it the engine would appear twice.
        Global.Train.Clear();
        // Selection sort: each pass moves the item with the smallest south-coupler x from Temp to
        // Train, leaving Temp empty.
        while (Global.Temp.Count > 0) 
        {
            float min = float.MaxValue;
            for (i = 0; i < Global.Temp.Count; i++)
            {
                if (Global.Temp[i].southCouplerPos.x < min)
                {
                    min = Global.Temp[i].southCouplerPos.x;
                    lowest = i;
                }
            }
            Global.Train.Add (Global.Temp[lowest]);
            Global.Temp.RemoveAt(lowest);
        }
        DisplayTrain();
    }

    /// <summary>
    /// The coupler of car icar that does not hold vehicle from. A car turned round while coupled
    /// holds the vehicle before it with its south coupler.
    /// </summary>
    private CouplerScript OnwardCoupler(int icar, int from)
    {
        if (Global.Car[icar].SCS.isCoupled && Global.Car[icar].SCS.indexOther == from)
        {
            return Global.Car[icar].NCS;
        }
        return Global.Car[icar].SCS;
    }

    private void DisplayTrain()
    {
        string display = "Train:";
        for (int i = 0; i < Global.Train.Count; i++)
        {
            display = display + " " + Global.GetTrainItemType(Global.Train[i].type);
            if (Global.Train[i].type == Global.enumTrainItemType.CAR)
            {
                display = display + " " + Global.Train[i].car.number.ToString() + " ";
            }
        }
        print(display);
    }

    private void AddEngine()
    {
        Global.classTrainItem item = new Global.classTrainItem (Global.enumTrainItemType.ENGINE, Global.Engine, null);
        CalculateEngineCouplerPositions(item);
        Global.Temp.Add (item);
        Global.Train.Add (item);
    }

    /// <summary>
    /// Coupler positions are the body position plus the coupler's local offset, ignoring rotation.
    /// When the engine faces the other way, the offsets are subtracted and the loco and tender swap
    /// which end they measure from.
    /// </summary>
    private void CalculateEngineCouplerPositions(Global.classTrainItem item)
    {
        if (Global.Engine.CCsouth)
        {
            item.southCouplerPos = Global.Engine.loco.transform.position + Global.Engine.southCoupler.transform.localPosition;
            item.south_isCoupled = Global.Engine.SCS.isCoupled;
            item.south_index = Global.Engine.SCS.index;
            item.northCouplerPos = Global.Engine.tender.transform.position + Global.Engine.northCoupler.transform.localPosition;
            item.north_isCoupled = Global.Engine.NCS.isCoupled;
            item.north_index = Global.Engine.NCS.index;
        }
        else 
        {
            item.northCouplerPos = Global.Engine.loco.transform.position - Global.Engine.northCoupler.transform.localPosition;
            item.north_isCoupled = Global.Engine.NCS.isCoupled;
            item.north_index = Global.Engine.NCS.index;
            item.southCouplerPos = Global.Engine.tender.transform.position - Global.Engine.southCoupler.transform.localPosition;
            item.south_isCoupled = Global.Engine.SCS.isCoupled;
            item.south_index = Global.Engine.SCS.index;
        }
    }

    private void AddCar(int icar)
    {
        Global.classTrainItem item = new Global.classTrainItem (Global.enumTrainItemType.CAR, null, Global.Car[icar]);
        CalculateCarCouplerPositions(item);
        Global.Temp.Add (item);
    }

    /// <summary>
    /// As for the engine, a car turned round (south false) mirrors its coupler offsets through the
    /// car's position rather than rotating them.
    /// </summary>
    private void CalculateCarCouplerPositions(Global.classTrainItem item)
    {
        if (item.car.south)
        {
            item.southCouplerPos = item.car.car.transform.position + item.car.southCoupler.transform.localPosition;
            item.northCouplerPos = item.car.car.transform.position + item.car.northCoupler.transform.localPosition;
        }
        else 
        {
            item.southCouplerPos = item.car.car.transform.position - item.car.southCoupler.transform.localPosition;
            item.northCouplerPos = item.car.car.transform.position - item.car.northCoupler.transform.localPosition;
        }

        item.south_isCoupled = item.car.SCS.isCoupled;
        item.south_index = item.car.SCS.index;
        item.north_isCoupled = item.car.NCS.isCoupled;
        item.north_index = item.car.NCS.index;
    }
}

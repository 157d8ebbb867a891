using UnityEngine;

/// <summary>
/// On each car prefab. Watches the car's order: a car standing at one of the spots of its type at
/// the station its order names is located, and its order text turns green.
/// </summary>
public class CarScript : MonoBehaviour
{
    public GameObject couplerSouth;
    public GameObject couplerNorth;
    private const float LOCATED_DISTANCE = 1f;

    void FixedUpdate()
    {
        if (Global.DoNotRun)
        {
            return;
        }
        // DoType gives both couplers the car's index in Global.Car.
        Global.classCar car = Global.Car[couplerSouth.GetComponent<CouplerScript>().index];
        if (car.located)
        {
            return;
        }
        for (int i = 0; i < car.nlocations; i++)
        {
            if (Vector3.Distance(transform.position, car.location[i]) < LOCATED_DISTANCE)
            {
                car.located = true;
                car.carOrderText.color = Color.green;
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// On each coupler. index is its vehicle (its index in Global.Car, or Global.nCars for the engine),
/// indexOther the vehicle it is coupled to, and south the end it was built at.
/// </summary>
public class CouplerScript : MonoBehaviour
{
    public bool isCoupled;
    public int index;
    public int indexOther;
    public bool south;
}

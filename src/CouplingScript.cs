using UnityEngine;

/// <summary>
/// Beside TrainScript, which hands it right-clicked couplers. A coupled coupler uncouples; an
/// uncoupled one couples to the other end of another vehicle whose coupler is near it.
/// </summary>
public class CouplingScript : MonoBehaviour
{
    private const float COUPLING_DISTANCE = 1.5f;

    public void StartCoupling(GameObject coupler)
    {
        CouplerScript CS = coupler.GetComponent<CouplerScript>();
        // The end that Global names it now, which turning swaps.
        bool south = coupler == GetCoupler(CS.index, true);
        if (CS.isCoupled)
        {
            // A south coupler holds the north one of the other vehicle, and the other way round,
            // unless one of the two was turned round while coupled.
            GameObject other = GetCoupler(CS.indexOther, !south);
            CouplerScript otherCS = other.GetComponent<CouplerScript>();
            if (!otherCS.isCoupled || otherCS.indexOther != CS.index)
            {
                other = GetCoupler(CS.indexOther, south);
                otherCS = other.GetComponent<CouplerScript>();
            }
            otherCS.isCoupled = false;
            CS.isCoupled = false;
            DestroyJoint(GetBody(coupler), GetBody(other));
            DestroyJoint(GetBody(other), GetBody(coupler));
        }
        else
        {
            GameObject other = null;
            for (int i = 0; i <= Global.nCars && other == null; i++)
            {
                GameObject near = GetCoupler(i, !south);
                if (i != CS.index && Vector3.Distance(near.transform.position, coupler.transform.position) < COUPLING_DISTANCE)
                {
                    other = near;
                }
            }
            if (other == null)
            {
                return;
            }
            CouplerScript otherCS = other.GetComponent<CouplerScript>();
            CS.isCoupled = true;
            CS.indexOther = otherCS.index;
            otherCS.isCoupled = true;
            otherCS.indexOther = CS.index;
            GetBody(coupler).gameObject.AddComponent<ConfigurableJoint>().connectedBody = GetBody(other);
        }
        GetComponent<TrainScript>().AssembleTrain();
    }

    /// <summary>
    /// Vehicle Global.nCars is the engine.
    /// </summary>
    private GameObject GetCoupler(int vehicle, bool south)
    {
        if (vehicle == Global.nCars)
        {
            return south ? Global.Engine.southCoupler : Global.Engine.northCoupler;
        }
        return south ? Global.Car[vehicle].southCoupler : Global.Car[vehicle].northCoupler;
    }

    /// <summary>
    /// A coupler's body is its parent's: loco, tender or car.
    /// </summary>
    private Rigidbody GetBody(GameObject coupler)
    {
        return coupler.transform.parent.GetComponent<Rigidbody>();
    }

    private void DestroyJoint(Rigidbody body, Rigidbody connected)
    {
        foreach (ConfigurableJoint joint in body.GetComponents<ConfigurableJoint>())
        {
            if (joint.connectedBody == connected)
            {
                Destroy(joint);
            }
        }
    }
}

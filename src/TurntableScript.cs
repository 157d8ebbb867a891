using System.Collections.Generic;
using UnityEngine;

public class TurntableScript : MonoBehaviour
{
    public Light turntableLight;
    private const float TRIGGER_RADIUS = 9.75f;
    private const float TURN_OK_RADIUS = 8.5f;

    private List <strucTrigger> triggers;
    private const float MAX_VELOCITY = 0.08f;
    /// <summary>
    /// At the 50 Hz physics rate, 100 ticks is about two seconds between stopping on the table and
    /// starting to turn.
    /// </summary>
    private const int WAIT_TIME = 100;// Can be adjusted as needed. Fixed update ticks of delay after stopping.
    private int timeCount;
    private Quaternion rotationQuarterDegree;
    /// <summary>
    /// 720 steps of 0.25 degrees give the 180 degree turn, one step per FixedUpdate.
    /// </summary>
    private const int ROTATION_180 = 720; // 180 x 4 is a 180 degree rotation                                
    private float rotationCount;
    private float turnedMass;
    enum enumState { IDLE, READY, RUNNING, WAITING }
    enum enumType {ENGINE, CAR};
    private enumState State;
    private const int WAIT_OVER_COUNT = 50; // Can be adjusted as needed. Fixed update ticks of wait after rotation.
    private int WaitOverCount; 
    struct strucTrigger {
        public enumType type;
        public int iCar;
        };
    private MovementScript MS;

    void Awake()
    {
        rotationQuarterDegree = Quaternion.AngleAxis(0.25f, Vector3.up);
        MS = FindObjectOfType<MovementScript>();
        triggers = new List<strucTrigger>();
        State = enumState.IDLE;
    }

    void FixedUpdate()
    {
        if (Global.DoNotRun)
        {
            return;
        }
        Operate();
    }

    private void Operate()
    {
        switch (State)
        {
            case enumState.IDLE:
                if (triggers.Count == 0)
                {
                    turntableLight.color = Color.black;
                    break;
                }
                turntableLight.color = Color.red;
                break;

            case enumState.READY:
                turntableLight.color = Color.green;
                timeCount -= 1;
                if (timeCount <= 0) // Rotate at end of timeCount
                {
                    // The turned body's mass is set to zero during the turn and saved in turnedMass,
                    // then restored when the turn ends.
                    rotationCount = ROTATION_180;
                    // Play with the mass, mass = angular friction. 
                    if (triggers[0].type == enumType.ENGINE)
                    {
                        // Turntable present unbalanced condition when loco only is on and engine assumes   
                        // strange angles. 
                        turnedMass = Global.Engine.locoRB.mass;
                        Global.Engine.locoRB.mass = 0; // Temp
                    }
                    else
                    {
                        turnedMass = Global.Car[triggers[0].iCar].rb.mass;
                        Global.Car[triggers[0].iCar].rb.mass = 0; // Temp
                    }
                    State = enumState.RUNNING;
                }
                break;

            case enumState.RUNNING:
                turntableLight.color = Color.green;
                this.transform.rotation = rotationQuarterDegree * this.transform.rotation;
                rotationCount -= 1;
                if (rotationCount <= 0)
                {
                    if (triggers[0].type == enumType.ENGINE)
                    {
                        Global.Engine.locoRB.mass = turnedMass;
                        // The engine's orientation flag flips with the table so its coupler ends
                        // stay correct for TrainScript.
                        Global.Engine.CCsouth = !Global.Engine.CCsouth;
                        Global.TurnEngine();                    
                    }
                    else 
                    {
                        Global.Car[triggers[0].iCar].rb.mass = turnedMass;
                        Global.TurnCar (triggers[0].iCar);
                    }
                    // Movement blocked in SetReady is released only after the turn completes.
                    MS.stopMovement = false;
                    WaitOverCount = 0;
                    State = enumState.WAITING;
                }
                break;
                // State variable changes once after rotation. Here make sure nothings on the 
                // turntable waiting for a certain length of time before allowing more rotation.
                // 49 = 1 second. Adjust as needed.

            case enumState.WAITING:
                turntableLight.color = Color.red;
                WaitOverCount += 1;
                if (WaitOverCount > WAIT_OVER_COUNT)
                {
                    turntableLight.color = Color.black;
                    // Then wait for new triggers to start another rotation.
                    triggers.Clear();
                    State = enumState.IDLE;
                }
                break;
        }
        return;
    }

    /// <summary>
    /// Any collider staying in the table's trigger starts a check while idle, and while waiting
    /// resets the wait count so the next turn cannot begin until the table has been clear for
    /// WAIT_OVER_COUNT ticks.
    /// </summary>
    void OnTriggerStay (Collider other)
    {
        if (State == enumState.IDLE)
        {
            IdleToReady();
        }
        // Keep waiting while something is still on the turntable.
        else if (State == enumState.WAITING)
        {
            WaitOverCount = 0;
        }
    }

    /// <summary>
    /// Counts coupler ends within TURN_OK_RADIUS of the table centre. A turn is allowed only when
    /// exactly two ends are inside: both engine ends, or both ends of one car. Anything else means
    /// part of another vehicle is on the table.
    /// </summary>
    private void IdleToReady()
    {
        // Get a list of triggers entering the trigger colider of only Cars and Engine. 
        triggers.Clear();
        var trigger = new strucTrigger ();
        // The same trigger struct is reused, so for engine entries iCar keeps whatever it held
        // before.
        if (Vector3.Distance (Global.Engine.southCoupler.transform.position, transform.position) < TURN_OK_RADIUS)
        {
            trigger.type = enumType.ENGINE;
            triggers.Add (trigger);
        }
        if (Vector3.Distance (Global.Engine.northCoupler.transform.position, transform.position) < TURN_OK_RADIUS) 
        {
            trigger.type = enumType.ENGINE;
            triggers.Add (trigger);
        }
        for (int icar = 0; icar < Global.nCars; icar++)
        {
            if (Vector3.Distance(Global.Car[icar].southCoupler.transform.position, transform.position) < TURN_OK_RADIUS)
            {
                trigger.type = enumType.CAR;
                trigger.iCar = icar;
                triggers.Add (trigger);
            }
            if (Vector3.Distance(Global.Car[icar].northCoupler.transform.position, transform.position) < TURN_OK_RADIUS)
            {
                trigger.type = enumType.CAR;
                trigger.iCar = icar;
                triggers.Add (trigger);
            }
        }

        // Test for any triggers for cars entering and alowable velocities
        if (triggers.Count != 2)
        {
            return;
        }

        if (triggers[0].type == enumType.ENGINE)
        {
            if (triggers[1].type == enumType.ENGINE)
            {
                if (Global.Engine.locoRB.velocity.magnitude < MAX_VELOCITY)
                {
                    SetReady();
                    return;
                }
            }
        }
        else if (triggers[1].type == enumType.CAR && triggers[1].iCar == triggers[0].iCar)
        {
            if (Global.Car[trigger.iCar].rb.velocity.magnitude < MAX_VELOCITY)
            {
                SetReady();
            }
        }
    }

    /// <summary>
    /// Stops player movement so the vehicle stays put through the delay and rotation.
    /// </summary>
    private void SetReady()
    {
        MS.stopMovement = true;
        timeCount = WAIT_TIME;          // Can be any time
        State = enumState.READY;
    }
}

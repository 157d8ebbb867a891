using UnityEngine;
using UnityEngine.UI;

public class MovementScript : MonoBehaviour
{
    [HideInInspector]
    public bool stopMovement;

    public Slider throttleSlider;
    public Toggle directionToggle;
    Image directionImage;
    public Text directionLabel;

    public Slider brakeSlider;
    public GameObject brakeHandle;
    Image brakeHandleImage;

    public Text speedText;

    Animator locoAnimator;
    ParticleSystem locoSmoke;
    public AudioChannelScript ACS_Chuff;
    public AudioChannelScript ACS_Wheels;

    //the X coordinate of the loco is the wheel position. We use the
    //wheel position to determine what the position should be at next and then play the "click". Each click tries to hit the target before going on to the next target
    //so the next click point is based on the wheel position, not the previous target
    const float MIN_WHEEL_SPEED = 0.5f;
    const float CLICK_1 = 6.67f; //the first click is at 6.67f
    const float CLICK_2 = 8f; //clicks after that are at 8f
    bool click_1_done;
    float startX;

    const float DRIVER_ROTATION_MULTIPLIER = 0.33f;
    const float MAXIMUM_SPEED = 10f;//meters per second - anything more and the throttle has no movement force

    Vector3 currentVelocity;

    float currentSpeed;

    public GameObject couplerSouth;
    public GameObject couplerNorth;

    int smokeCount = 200;

    /// <summary>
    /// The multiplier is chosen by the number of items in the train, so the force grows with the
    /// load. With an empty list, index 0 gives no force.
    /// </summary>
    float[] throttleMultiplier = new float[] { 0f, 70f, 70f, 75f, 75f, 80f, 85f, 85f };
    float[] brakeMultiplier = new float[] { 0f, 90f, 90f, 95f, 95f, 100f, 105f, 105f };

    Vector3 lockPosition;
    const float LOCK_SPEED = 0.1f;
    const float MPS_TO_MPH = 2.24f;

    void Awake()
    {
        stopMovement = false;
        locoAnimator = GetComponent<Animator>();
        locoAnimator.speed = LOCK_SPEED;
        locoSmoke = GetComponentInChildren<ParticleSystem>();

        ACS_Chuff.type = AudioChannelScript.enumType.ONCE;
        ACS_Wheels.type = AudioChannelScript.enumType.ONCE;

        directionLabel.text = "Forward";
        directionToggle.isOn = true;
        directionImage = directionToggle.GetComponentInChildren<Image>();
        directionImage.color = Color.green;

        brakeHandleImage = brakeHandle.GetComponent<Image>();
    }

    private void Update()
    {
        if (Global.DoNotRun)
        {
            return;
        }


    }

    private void FixedUpdate()
    {
        if (Global.DoNotRun)
        {
            return;
        }
        // The station is found again every physics step from the loco's X position.
        Global.currentStation = Global.GetStation(Global.Engine.loco.transform.position.x);

        currentVelocity = Global.Engine.locoRB.velocity;
        currentSpeed = currentVelocity.magnitude;
        speedText.text = ((int)(currentSpeed * MPS_TO_MPH)).ToString(); //speedText is in MPH

        // The loco's local right axis points backwards, so forward motion uses -right.
        Vector3 locoDirection = Global.Engine.loco.transform.right;
        if (Global.Engine.forward)
        {
            locoDirection = -locoDirection;
        }

        //position to apply the force to - up a bit to simulate throttle
        Vector3 forcePos = transform.position + new Vector3(0, Global.FORCE_Y, 0); //offset the the throttle force up a little bit

        // While standing, a chuff is emitted after 200 steps, then every 500 steps. The counter is
        // not reset when the train moves, so the count carries over.
        if (currentSpeed <= LOCK_SPEED)
        {
            smokeCount--;
            if (smokeCount == 0)
            {
                smokeCount = 500;
                EmitSmokeChuff();
            }
        }

        locoAnimator.speed = currentSpeed * DRIVER_ROTATION_MULTIPLIER; //driver speed is based on linear speed
                                                                                                                             //animator speed is always positive, so direction needs to be controlled here
        if (Vector3.Dot(Global.Engine.locoRB.velocity, Global.Engine.loco.transform.right) < 0)
        {
            locoAnimator.SetFloat("SpeedMultiplier", 1f);
        }
        else
        {
            locoAnimator.SetFloat("SpeedMultiplier", -1f);
        }

        WheelClick();

        //apply the throttle
        float throttleMove = throttleSlider.value * throttleMultiplier[Global.Train.Count]; //when launching, a force is needed equal to the weight of the train so add a bit more for extra movement
        //since the speed isn't exact due to physics calcs, just stop trying to throttle if the speed is too much
        if (currentSpeed > MAXIMUM_SPEED)
        {
            throttleMove = 0f;
        }

        if (brakeSlider.value > 0f)
        {
            brakeHandleImage.color = Color.red;
        }
        else
        {
            brakeHandleImage.color = Color.green;
        }

        // Brake force is scaled by train size the same way as the throttle.
        float brakeMove = brakeSlider.value * brakeMultiplier[Global.Train.Count]; //to get going, same idea - need more brake power to keep the thing still

        // When stopMovement is set, the controls are zeroed and no force is applied. The lock is
        // also cleared.
        if (stopMovement)
        {
            throttleSlider.value = 0f;
            brakeSlider.value = 0f;
            Global.Engine.locoRB.AddForceAtPosition(0f * locoDirection, forcePos);
            lockPosition = Vector3.zero;
            return;
        }

        // The brakes lock only when the brake is more than 10% over the throttle and the loco is
        // nearly still. For example, throttle 1 with 4 items gives 75, so a brake above 82.5 is
        // needed.
        if ((brakeMove > throttleMove * 1.1f) && currentSpeed < LOCK_SPEED) //lock up the brakes
        {
            // The position is recorded once when the lock starts, and the loco is pinned there on
            // each later step. Vector3.zero is used to mean that no lock is set.
            if (lockPosition == Vector3.zero)
            {
                lockPosition = Global.Engine.loco.transform.position;
            }
            Global.Engine.locoRB.position = lockPosition;
            return;
        }

        // The brake force is flipped to act against the motion when the loco rolls opposite to its
        // set direction.
        if (Vector3.Dot(currentVelocity, locoDirection) < 0)
        {
            brakeMove = -brakeMove;
        }

        Global.Engine.locoRB.AddForceAtPosition((throttleMove - brakeMove) * locoDirection, forcePos);
        lockPosition = Vector3.zero;
    }

    /// <summary>
    /// Clicks are measured from startX along X only. The first click comes at 6.67 units, the next
    /// 8 units after the start point, and then startX moves to the current X. Going below
    /// MIN_WHEEL_SPEED resets the cycle.
    /// </summary>
    void WheelClick() 
    {
        if (currentSpeed < MIN_WHEEL_SPEED )
        {
            startX = Global.Engine.loco.transform.position.x;
            click_1_done = false;
            return;
        }

        if (click_1_done)
        {
            if (Mathf.Abs(Global.Engine.loco.transform.position.x - startX) >= CLICK_2)
            {
                ACS_Wheels.Play();
                click_1_done = false;
                startX = Global.Engine.loco.transform.position.x;
            }
        }
        else
        {
            if (Mathf.Abs(Global.Engine.loco.transform.position.x - startX) >= CLICK_1)
            {
                ACS_Wheels.Play();
                click_1_done = true;
            }
        }
    }

    /// <summary>
    /// Meant to be called from the driver animation, so chuffs stay in time with the wheel turning.
    /// </summary>
    public void DriverEvent()
    {
        EmitSmokeChuff();
    }

    void EmitSmokeChuff() 
    {
        locoSmoke.Emit(5);
        ACS_Chuff.Play();
    }

    public void DirectionOnValueChanged()
    {
        if (directionToggle.isOn)
        {
            directionImage.color = Color.green;
            directionLabel.text = "Forward";
            Global.Engine.forward = true;
        }
        else
        {
            directionImage.color = Color.red;
            directionLabel.text = "Reverse";
            Global.Engine.forward = false;
        }
    }

    /// <summary>
    /// This syncs the toggle to Global.Engine.forward. DirectionOnValueChanged is called explicitly
    /// so the label and colour update even if the toggle value did not change.
    /// </summary>
    public void SetForward()
    {
        if (Global.Engine.forward)
        {
            directionToggle.isOn = true;
        }
        else
        {
            directionToggle.isOn = false;
        }
        DirectionOnValueChanged();
    }
}

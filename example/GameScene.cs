// The host's part, as the Unity editor and player would do it: the scene, built in code (engine
// scenes are not written, and art is a blank placeholder), the frames, and the player's input.
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameScene
{
    public TrainMasterScript master;
    public MovementScript movement;
    public TurnoutControlScript turnout;
    public TurntableScript turntable;

    const string USAGE = "commands: cars N, start, throttle V, brake V, direction, turnout, " +
        "click engine south|north, click car I south|north, run N, show";

    public static GameScene Build()
    {
        Object.UnloadScene();
        GameScene scene = new GameScene();

        // The engine: loco and tender, 14 from coupler to coupler.
        GameObject loco = Vehicle("Loco", 20f, -3.5f, 3f);
        GameObject locoFrontCoupler = Coupler("LocoFrontCoupler", loco, -4.5f);
        loco.AddComponent<Animator>().clipEvent = "DriverEvent";
        Make<ParticleSystem>("Smoke", loco);
        GameObject tender = Vehicle("Tender", 10f, -3f, 2f);
        tender.AddComponent<ConfigurableJoint>().connectedBody = loco.GetComponent<Rigidbody>();
        GameObject tenderRearCoupler = Coupler("TenderRearCoupler", tender, 2.8f);

        MovementScript movement = scene.movement = loco.AddComponent<MovementScript>();
        movement.throttleSlider = Make<Slider>("Throttle");
        movement.brakeSlider = Make<Slider>("Brake");
        movement.directionToggle = Make<Toggle>("Direction");
        Make<Image>("Background", movement.directionToggle.gameObject);
        movement.directionLabel = Make<Text>("Label", movement.directionToggle.gameObject);
        movement.brakeHandle = Make<Image>("BrakeHandle").gameObject;
        movement.speedText = Make<Text>("Speed");
        movement.ACS_Chuff = Make<AudioChannelScript>("Chuff");
        movement.ACS_Chuff.gameObject.AddComponent<AudioSource>();
        movement.ACS_Wheels = Make<AudioChannelScript>("Wheels");
        movement.ACS_Wheels.gameObject.AddComponent<AudioSource>();

        Make<Camera>("Main Camera").gameObject.AddComponent<FollowScript>();

        TrainMasterScript master = scene.master = Make<TrainMasterScript>("TrainMaster");
        master.gameObject.AddComponent<TrainScript>();
        master.gameObject.AddComponent<CouplingScript>();
        master.Loco = loco;
        master.LocoFrontCoupler = locoFrontCoupler;
        master.Tender = tender;
        master.TenderRearCoupler = tenderRearCoupler;
        master.BoxPrefab = CarPrefab("Box");
        master.FlatPrefab = CarPrefab("Flat");
        master.StockPrefab = CarPrefab("Stock");
        master.GondolaPrefab = CarPrefab("Gondola");
        master.CombinePrefab = CarPrefab("Combine");
        master.boxMaterial = Materials("Box", 101, 4);
        master.flatMaterial = Materials("Flat", 201, 4);
        master.gondolaMaterial = Materials("Gondola", 301, 3);
        master.stockMaterial = Materials("Stock", 401, 3);
        master.combineMaterial = Materials("Combine", 501, 1);
        for (int i = 0; i < master.carOrder.Length; i++)
        {
            master.carOrder[i] = Make<Text>("CarOrder" + (i + 1));
        }
        master.dropdown = Make<Dropdown>("Cars");

        // The turnout and the turntable, on the engine's track at Laws, south of the home spot.
        TurnoutControlScript turnout = scene.turnout = Make<TurnoutControlScript>("Turnout");
        turnout.transform.position = new Vector3(315f, Global.RAIL_TOP_Y, 292.9f);
        turnout.occupiedTrigger = Box(turnout.gameObject, new Vector3(0f, 1f, 0f), new Vector3(10f, 3f, 4f));
        turnout.occupiedTrigger.isTrigger = true;
        Make<Animator>("Points", turnout.gameObject);
        turnout.controlButton = Make<Button>("TurnoutButton");
        turnout.controlButton.image = turnout.controlButton.gameObject.AddComponent<Image>();
        turnout.mainCollider = Box(Child("MainRoute", turnout.gameObject), new Vector3(0f, 0.1f, 0f), new Vector3(10f, 0.2f, 2f)).gameObject;
        turnout.branchCollider = Box(Child("BranchRoute", turnout.gameObject), new Vector3(0f, 0.1f, -3f), new Vector3(10f, 0.2f, 2f)).gameObject;
        turnout.mainStop = Box(Child("MainStop", turnout.gameObject), new Vector3(-6f, 0.1f, -3f), new Vector3(0.5f, 0.2f, 2f));
        turnout.branchStop = Box(Child("BranchStop", turnout.gameObject), new Vector3(-6f, 0.1f, 0f), new Vector3(0.5f, 0.2f, 2f));

        TurntableScript turntable = scene.turntable = Make<TurntableScript>("Turntable");
        turntable.transform.position = new Vector3(280f, Global.RAIL_TOP_Y, 292.9f);
        // Its trigger reaches TRIGGER_RADIUS (9.75) from the centre.
        Box(turntable.gameObject, new Vector3(0f, 1f, 0f), new Vector3(19.5f, 3f, 19.5f)).isTrigger = true;
        turntable.turntableLight = Make<Light>("TurntableLight", turntable.gameObject);

        // As at load, Awake goes to every object in the scene.
        Send("Awake");
        return scene;
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent?.transform, false);
        return gameObject;
    }

    static T Make<T>(string name, GameObject parent = null) where T : Component, new() => Child(name, parent).AddComponent<T>();

    static BoxCollider Box(GameObject gameObject, Vector3 center, Vector3 size)
    {
        BoxCollider box = gameObject.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    // A body whose box runs along X from start to end, ending short of its couplers.
    static GameObject Vehicle(string name, float mass, float start, float end)
    {
        GameObject body = new GameObject(name);
        Rigidbody rb = body.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.drag = 0.1f;
        Box(body, new Vector3((start + end) / 2f, 0.75f, 0f), new Vector3(end - start, 1.5f, 3f));
        return body;
    }

    // A coupler stands at the top of its body, and its box stands taller, so that it can be
    // right-clicked from the camera over the bodies between.
    static GameObject Coupler(string name, GameObject body, float x)
    {
        CouplerScript coupler = Make<CouplerScript>(name, body);
        coupler.transform.localPosition = new Vector3(x, 1.5f, 0f);
        coupler.gameObject.tag = "Coupler";
        Box(coupler.gameObject, new Vector3(0f, 0.5f, 0f), new Vector3(1f, 2f, 1f));
        return coupler.gameObject;
    }

    // A prefab: inactive, out of the running scene. Its couplers stand 13 apart.
    static GameObject CarPrefab(string name)
    {
        GameObject car = Vehicle(name, 10f, -5.5f, 5.5f);
        car.SetActive(false);
        Make<MeshRenderer>("Body", car);
        CarScript script = car.AddComponent<CarScript>();
        script.couplerSouth = Coupler("CouplerSouth", car, -6.5f);
        script.couplerNorth = Coupler("CouplerNorth", car, 6.5f);
        return car;
    }

    static Material[] Materials(string type, int firstNumber, int count) =>
        Enumerable.Range(firstNumber, count).Select(n => new Material { name = type + n }).ToArray();

    static void Send(string method)
    {
        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled))
        {
            behaviour.Run(method);
        }
    }

    // One frame, as Unity runs them at 50 physics steps a second.
    public void Frame()
    {
        Send("FixedUpdate");
        Physics.Simulate(Time.fixedDeltaTime);
        foreach (Animator animator in Object.FindObjectsOfType<Animator>().Where(a => a.enabled))
        {
            animator.Update(Time.fixedDeltaTime);
        }
        Send("Update");
        Send("LateUpdate");
        Input.SetMouse(Vector3.zero, -1);
    }

    public string Command(string line)
    {
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        float value = 0f;
        int number = 0;
        bool numbered = words.Length > 1 && int.TryParse(words[1], out number);
        bool valued = words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        switch (words.FirstOrDefault())
        {
            case null:
                return "";
            case "cars" when numbered:
                if (number < Global.MIN_CARS || number > Global.MAX_CARS)
                {
                    return "the dropdown offers 3 to 6 cars";
                }
                master.dropdown.value = number - Global.MIN_CARS;
                return "";
            case "start":
                if (!Global.DoNotRun)
                {
                    return "the game has started";
                }
                master.StartButtonPressed();
                return "";
            case "throttle" when valued:
                movement.throttleSlider.value = value;
                return "";
            case "brake" when valued:
                movement.brakeSlider.value = value;
                return "";
            case "direction":
                // The toggle's On Value Changed event calls MovementScript.
                movement.directionToggle.isOn = !movement.directionToggle.isOn;
                movement.DirectionOnValueChanged();
                return "";
            case "turnout":
                // Unity's event system clicks only an enabled button.
                if (turnout.controlButton.enabled)
                {
                    turnout.ControlButtonPressed();
                }
                return "";
            case "click":
                return Click(words.Skip(1).ToArray());
            case "run" when numbered:
                for (int i = 0; i < number; i++)
                {
                    Frame();
                }
                return "";
            case "show":
                return Show();
        }
        return USAGE;
    }

    // Right-clicks a coupler: the mouse is over it, and button 1 goes down, for one frame.
    string Click(string[] words)
    {
        GameObject coupler = null;
        bool south = words.LastOrDefault() == "south";
        if (words.Length == 2 && words[0] == "engine" && !Global.DoNotRun)
        {
            coupler = south ? Global.Engine.southCoupler : Global.Engine.northCoupler;
        }
        else if (words.Length == 3 && words[0] == "car" && int.TryParse(words[1], out int i) && i >= 0 && i < Global.Car.Length)
        {
            coupler = south ? Global.Car[i].southCoupler : Global.Car[i].northCoupler;
        }
        if (coupler == null || (!south && words.Last() != "north"))
        {
            return "click engine south|north, or click car I south|north with a car of the train that started";
        }
        Input.SetMouse(coupler.transform.position, 1);
        Frame();
        return "";
    }

    // What the screen shows.
    public string Show()
    {
        System.Text.StringBuilder screen = new System.Text.StringBuilder();
        screen.AppendLine($"speed {movement.speedText.text} MPH, {movement.directionLabel.text} ({Name(movement.directionToggle.GetComponentInChildren<Image>().color)})");
        screen.AppendLine(System.FormattableString.Invariant($"throttle {movement.throttleSlider.value:F2}, brake {movement.brakeSlider.value:F2}, brake handle {Name(movement.brakeHandle.GetComponent<Image>().color)}"));
        foreach (Text order in master.carOrder.Where(t => t.text != ""))
        {
            screen.AppendLine($"order: {order.text} ({Name(order.color)})");
        }
        screen.AppendLine($"turnout button {Name(turnout.controlButton.image.color)}, {(turnout.controlButton.enabled ? "enabled" : "disabled")}");
        screen.AppendLine(System.FormattableString.Invariant($"turntable light {Name(turntable.turntableLight.color)}, angle {TableAngle():F1}"));
        screen.AppendLine($"loco {master.Loco.transform.position}, tender {master.Tender.transform.position}, camera {Camera.main.transform.position}");
        for (int i = 0; i < Global.Car.Length; i++)
        {
            screen.AppendLine($"car {i} ({Global.Car[i].number}) {Global.Car[i].car.transform.position}");
        }
        screen.Append($"smoke puffs {movement.GetComponentInChildren<ParticleSystem>().particleCount}, " +
            $"chuffs {movement.ACS_Chuff.GetComponent<AudioSource>().plays}, wheel clicks {movement.ACS_Wheels.GetComponent<AudioSource>().plays}");
        return screen.ToString();
    }

    // The turntable's angle about the vertical, 0 to 360 degrees.
    public double TableAngle()
    {
        Quaternion table = turntable.transform.rotation;
        return (360 + 2 * System.Math.Atan2(table.y, table.w) * 180 / System.Math.PI) % 360;
    }

    static string Name(Color color) =>
        color.Equals(Color.green) ? "green" : color.Equals(Color.red) ? "red" : color.Equals(Color.black) ? "black" : color.Equals(Color.white) ? "white" : color.ToString();
}

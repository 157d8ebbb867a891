/*
 * Plays whole games through GameScene and checks the outcome in Global's shared statics and in the
 * scene's controls. Start seeds Random, builds the scene and sends the cars and start commands.
 * Play sends further commands, such as run N, which moves the game on N frames, and fails on any
 * command that answers with text. Bring stands in for travel along the track by moving a body, and
 * a test that needs a second game calls Start again.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test builds the example's scene, starts the game with a seeded Random and plays it with the
// example's own input. Seed 5 starts at the home spot (2, facing south); seed 13 at spot 3, facing
// north.
public class GameTests
{
    /// <summary>
    /// Random is seeded before Build and before the cars and start commands so that a seed gives
    /// the same spot and orders on each run, which the seed notes above depend on; cars defaults to
    /// 3.
    /// </summary>
    static GameScene Start(int seed, int cars = 3)
    {
        Global.DoNotRun = true;
        Random.InitState(seed);
        GameScene scene = GameScene.Build();
        Play(scene, "cars " + cars, "start");
        return scene;
    }

    static void Play(GameScene scene, params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal("", scene.Command(command));
        }
    }

    // Where the stand-in has no track, the car's body is set where the track would have brought it:
    // here with its coupler at the given point.
    static void Bring(int iCar, GameObject coupler, Vector3 at)
    {
        // Moves the body by the gap between coupler and body, so the coupler keeps its offset:
        // body at x 100, coupler at 104 and target 110 put the body at 106 and the coupler at 110.
        Global.Car[iCar].rb.position = at - (coupler.transform.position - Global.Car[iCar].rb.position);
    }

    /// <summary>
    /// Counts joints held by either body and aimed at the other, so one coupling counts once
    /// whichever side holds its joint.
    /// </summary>
    static int Joints(Rigidbody a, Rigidbody b) =>
        a.GetComponents<ConfigurableJoint>().Count(j => j.connectedBody == b) + b.GetComponents<ConfigurableJoint>().Count(j => j.connectedBody == a);

    static Vector3 Loco => Global.Engine.loco.transform.position;

    [Fact]
    public void StartPlacesTheEngineAndGivesEachCarAnOrder()
    {
        // Console output is captured while Start runs and put back in finally, so a failing Start
        // leaves later tests on the real console.
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter printed = new System.IO.StringWriter();
        System.Console.SetOut(printed);
        GameScene scene;
        try
        {
            scene = Start(3, 5);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        Assert.Equal("Train: Engine", printed.ToString().Trim());
        Text[] orders = scene.master.carOrder;
        Assert.Equal(5, orders.Count(t => t.text != ""));
        for (int i = 0; i < 5; i++)
        {
            Match order = Regex.Match(orders[i].text, @"^(Box Car|Flat Car|Stock Car|Gondola|Combine) (\d{3}) to (Keeler|Laws|Mina)$");
            Assert.True(order.Success, orders[i].text);
            Assert.Equal(Global.Car[i].number.ToString(), order.Groups[2].Value);
            // The inner GetStation turns the car's x into its station and the outer gives that
            // station's name, which must differ from the order's: no car is ordered to where it
            // starts.
            Assert.NotEqual(Global.GetStation(Global.GetStation(Global.Car[i].car.transform.position.x)), order.Groups[3].Value);
        }
        // Single fails unless the loco stands exactly on one listed spot and on no second one; the
        // tender must then sit on that spot's tender location, 6.7 away to three places.
        Global.structEngineLocation spot = Global.engineLocations.Single(l => l.locoLocation == Loco);
        Assert.True(spot.tenderLocation == Global.Engine.tender.transform.position);
        Assert.Equal(6.7f, Vector3.Distance(Loco, spot.tenderLocation), 3);
        Assert.Equal(Global.enumTrainItemType.ENGINE, Assert.Single(Global.Train).type);
    }

    [Fact]
    public void ThrottleDirectionAndBrakeDriveTheLoco()
    {
        GameScene scene = Start(5);
        Vector3 forward = -Global.Engine.loco.transform.right;
        Vector3 from = Loco;
        Play(scene, "throttle 1", "run 150");
        Assert.True(Vector3.Dot(Loco - from, forward) > 5f);
        float speed = Global.Engine.locoRB.velocity.magnitude;
        // The shown speed is the speed times 2.24, cut to a whole number: 4.5 gives 10.08 and so
        // "10".
        Assert.Equal(((int)(speed * 2.24f)).ToString(), scene.movement.speedText.text);
        Assert.NotEqual("0", scene.movement.speedText.text);

        Play(scene, "direction");
        Assert.Equal("Reverse", scene.movement.directionLabel.text);
        Assert.Equal(Color.red, scene.movement.directionToggle.GetComponentInChildren<Image>().color);
        Play(scene, "run 300");
        Assert.True(Vector3.Dot(Global.Engine.locoRB.velocity, forward) < -1f);

        Play(scene, "throttle 0.5", "brake 1", "run 400");
        Assert.Equal("0", scene.movement.speedText.text);
        Assert.Equal(Color.red, scene.movement.brakeHandle.GetComponent<Image>().color);
        Vector3 stopped = Loco;
        // Exact equality: the stopped loco must not creep at all over another 100 frames.
        Play(scene, "run 100");
        Assert.True(stopped == Loco);
    }

    [Fact]
    public void StandingChuffsAndRunningWheelsClick()
    {
        GameScene scene = Start(5);
        AudioSource chuff = scene.movement.ACS_Chuff.GetComponent<AudioSource>();
        AudioSource wheels = scene.movement.ACS_Wheels.GetComponent<AudioSource>();
        // While standing, the first chuff comes in frame 200 and the next in frame 700, 500 later;
        // frames 201 to 699 add none.
        Play(scene, "run 199");
        Assert.Equal(0, chuff.plays);
        Play(scene, "run 1");
        Assert.Equal(1, chuff.plays);
        Assert.Equal(5, scene.movement.GetComponentInChildren<ParticleSystem>().particleCount);
        Play(scene, "run 499");
        Assert.Equal(1, chuff.plays);
        Play(scene, "run 1");
        Assert.Equal(2, chuff.plays);

        // Each click is heard in the step whose start finds the loco that far from where it set off:
        // at 6.67, then each 8 further.
        float home = Loco.x;
        float[] clickedAt = new float[4];
        Play(scene, "throttle 1");
        while (wheels.plays < 4)
        {
            // Distance is home minus x because, from seed 5's home spot, the loco runs towards -X.
            float before = home - Loco.x;
            int plays = wheels.plays;
            scene.Frame();
            if (wheels.plays > plays)
            {
                clickedAt[plays] = before;
            }
        }
        // The four lower ends, 6.67, 8, 14.67 and 16, form two runs 8 apart; each range's width
        // allows for how far past its mark the loco may stand when a frame starts.
        Assert.InRange(clickedAt[0], 6.67f, 6.8f);
        Assert.InRange(clickedAt[1], 8f, 8.2f);
        Assert.InRange(clickedAt[2], 14.67f, 14.9f);
        Assert.InRange(clickedAt[3], 16f, 16.2f);
    }

    [Fact]
    public void RightClickCouplesAndUncouplesACar()
    {
        GameScene scene = Start(13);
        // Facing north, the tender's rear coupler is the engine's south end.
        Bring(0, Global.Car[0].northCoupler, Global.Engine.southCoupler.transform.position);
        // The camera takes its place in the first frame.
        Play(scene, "run 1", "click car 0 north");
        Assert.True(Global.Car[0].NCS.isCoupled && Global.Engine.SCS.isCoupled);
        // The engine is indexed as nCars, one past the last car, while the engine's coupler names
        // car 0 by its own index.
        Assert.Equal(Global.nCars, Global.Car[0].NCS.indexOther);
        Assert.Equal(0, Global.Engine.SCS.indexOther);
        Assert.Equal(new[] { Global.enumTrainItemType.CAR, Global.enumTrainItemType.ENGINE }, Global.Train.Select(t => t.type));
        Assert.Same(Global.Car[0], Global.Train[0].car);
        Assert.Equal(1, Joints(Global.Car[0].rb, Global.Engine.tenderRB));

        // Clicking the engine's end of that coupling undoes it: both couplers free, no joint,
        // Train back to the engine alone.
        Play(scene, "click engine south");
        Assert.False(Global.Car[0].NCS.isCoupled || Global.Engine.SCS.isCoupled);
        Assert.Equal(0, Joints(Global.Car[0].rb, Global.Engine.tenderRB));
        Assert.Single(Global.Train);

        // Two cars meeting at a far station: their couplers are out of the camera's reach.
        Bring(1, Global.Car[1].northCoupler, Global.Car[2].southCoupler.transform.position);
        Play(scene, "click car 1 north");
        Assert.False(Global.Car[1].NCS.isCoupled || Global.Car[2].SCS.isCoupled);
    }

    [Fact]
    public void TurnoutThrowsExceptUnderTheEngine()
    {
        GameScene scene = Start(5);
        TurnoutControlScript turnout = scene.turnout;
        // The first press throws to the branch: branch collider active with its stop enabled, main
        // collider inactive with its stop off, the animator's Main false and the button red.
        Play(scene, "turnout");
        Assert.True(turnout.branchCollider.activeSelf && turnout.branchStop.enabled);
        Assert.False(turnout.mainCollider.activeSelf || turnout.mainStop.enabled);
        Assert.False(turnout.GetComponentInChildren<Animator>().GetBool("Main"));
        Assert.Equal(Color.red, turnout.controlButton.image.color);
        Play(scene, "turnout");
        Assert.True(turnout.mainCollider.activeSelf && turnout.GetComponentInChildren<Animator>().GetBool("Main"));
        Assert.Equal(Color.green, turnout.controlButton.image.color);

        // With the loco stopped on the turnout after 250 frames out and 200 braking, a press
        // disables the button and leaves it green, still set to main.
        Play(scene, "throttle 1", "run 250", "throttle 0", "brake 1", "run 200", "turnout");
        Assert.False(turnout.controlButton.enabled);
        Assert.Equal(Color.green, turnout.controlButton.image.color);

        Play(scene, "brake 0", "throttle 1", "run 250", "turnout");
        Assert.True(turnout.controlButton.enabled);
        Assert.Equal(Color.red, turnout.controlButton.image.color);
    }

    [Fact]
    public void TurntableTurnsTheEngineStoppedOnIt()
    {
        GameScene scene = Start(5);
        GameObject front = Global.Engine.southCoupler;
        Play(scene, "throttle 1", "run 350", "throttle 0", "run 100", "brake 1");
        while (!scene.movement.stopMovement)
        {
            scene.Frame();
        }
        Play(scene, "run 100");
        Assert.Equal(Color.green, scene.turntable.turntableLight.color);
        Assert.Equal(0, scene.TableAngle(), 3);
        // The table turns 0.25 degrees a frame: 719 frames give 179.75, short of the half turn,
        // with the loco still held and CCsouth set.
        Play(scene, "run 719");
        Assert.Equal(179.75, scene.TableAngle(), 2);
        Assert.True(Global.Engine.CCsouth && scene.movement.stopMovement);
        Play(scene, "run 1");
        Assert.Equal(180, scene.TableAngle(), 2);
        Assert.False(Global.Engine.CCsouth || scene.movement.stopMovement);
        // Turning swaps the engine's ends: the coupler object and its CouplerScript that were
        // south now serve as north.
        Assert.Same(front, Global.Engine.northCoupler);
        Assert.Same(front.GetComponent<CouplerScript>(), Global.Engine.NCS);
    }

    [Fact]
    public void TurntableTurnsACarAloneOnceAndNothingWithAnotherVehiclesEnd()
    {
        Vector3 centre = new Vector3(280f, Global.RAIL_TOP_Y, 292.9f);
        GameScene scene = Start(5);
        GameObject builtNorth = Global.Car[0].northCoupler;
        Global.Car[0].rb.position = centre;
        // 830 frames leave room for a full half turn of 720 frames at 0.25 degrees each.
        Play(scene, "run 830");
        Assert.Equal(180, scene.TableAngle(), 2);
        Assert.False(Global.Car[0].south);
        Assert.Same(builtNorth, Global.Car[0].southCoupler);
        Assert.Same(builtNorth.GetComponent<CouplerScript>(), Global.Car[0].SCS);

        scene = Start(5);
        Global.Car[0].rb.position = centre;
        // Car 1's north coupler at car 0's south end puts another vehicle's end on the table, so
        // nothing turns, both cars keep south and the loco is not held.
        Bring(1, Global.Car[1].northCoupler, Global.Car[0].southCoupler.transform.position);
        Play(scene, "run 830");
        Assert.Equal(0, scene.TableAngle(), 3);
        Assert.True(Global.Car[0].south && Global.Car[1].south);
        Assert.False(scene.movement.stopMovement);

        // Two cars meeting on the table, each with one end on it.
        scene = Start(5);
        Global.Car[0].rb.position = centre + new Vector3(6f, 0f, 0f);
        Bring(1, Global.Car[1].northCoupler, Global.Car[0].southCoupler.transform.position);
        Play(scene, "run 830");
        Assert.Equal(0, scene.TableAngle(), 3);
        Assert.True(Global.Car[0].south && Global.Car[1].south);
    }

    [Fact]
    public void CameraFollowsTheLocoAtTheSpotsViewAngle()
    {
        GameScene scene = Start(13);
        Transform camera = Camera.main.transform;
        // View angle 270: the camera stands 20 along +X from the loco and 8 above it.
        for (int i = 0; i < 2; i++)
        {
            Play(scene, "throttle 1", "run 100");
            Assert.True(Vector3.Distance(camera.position, Loco + new Vector3(20f, 8f, 0f)) < 0.001f);
        }
        // Shows the loco did leave spot 3, where seed 13 starts, so the camera was checked while
        // following a moving loco.
        Assert.True(Vector3.Distance(Loco, Global.engineLocations[3].locoLocation) > 5f);
    }

    [Fact]
    public void ACarAtItsDestinationIsLocated()
    {
        GameScene scene = Start(5);
        Global.Car[0].rb.position = Global.Car[0].location[0];
        // Car 1 at a spot of its type at another station than its order's.
        Global.Car[1].rb.position = new[] { Global.BoxCL, Global.FlatCL, Global.StockCL, Global.GondolaCL, Global.CombineCL }[(int)Global.Car[1].type]
            .First(l => l.station != Global.Car[1].station).position;
        Play(scene, "run 1");
        Assert.True(Global.Car[0].located);
        Assert.Equal(Color.green, scene.master.carOrder[0].color);
        Assert.False(Global.Car[1].located);
        Assert.NotEqual(Color.green, scene.master.carOrder[1].color);
    }

    [Fact]
    public void TestingStartUsesTheTestStationsSpots()
    {
        // These shared statics are set before Start and restored in finally so later tests start
        // from Keeler with TESTING off.
        Global.TESTING = true;
        Global.testStation = Global.enumStation.LAWS;
        try
        {
            Start(5);
            Assert.Contains(Loco.x, new[] { 350f, 340f });
            for (int i = 0; i < Global.nCars; i++)
            {
                Assert.True(Global.Car[i].car.transform.position == new Vector3(Global.lawsX[i], Global.RAIL_TOP_Y, 262f));
            }
        }
        finally
        {
            Global.TESTING = false;
            Global.testStation = Global.enumStation.KEELER;
        }
    }

    [Fact]
    public void AssembleTrainOrdersByXWhicheverWayTheEngineOrACarFaces()
    {
        foreach (int seed in new[] { 5, 13 })
        {
            GameScene scene = Start(seed);
            Bring(0, Global.Car[0].northCoupler, Global.Engine.southCoupler.transform.position);
            Play(scene, "run 1", "click car 0 north");
            Bring(1, Global.Car[1].southCoupler, Global.Engine.northCoupler.transform.position);
            Play(scene, "click car 1 south");
            Assert.Equal(3, Global.Train.Count);
            Assert.Same(Global.Car[0], Global.Train[0].car);
            Assert.Equal(Global.enumTrainItemType.ENGINE, Global.Train[1].type);
            Assert.Same(Global.Car[1], Global.Train[2].car);
        }

        // A car turned on the table while coupled to the engine, whose end stands just off it,
        // holds the engine at its south end.
        GameScene turned = Start(5);
        // Car 0 stands 1.5 units +X of the table's centre; the engine is then shifted so its south
        // coupler stands 1 unit +X of car 0's north coupler.
        Global.Car[0].rb.position = new Vector3(281.5f, Global.RAIL_TOP_Y, 292.9f);
        Vector3 shift = Global.Car[0].northCoupler.transform.position + Vector3.right - Global.Engine.southCoupler.transform.position;
        Global.Engine.locoRB.position += shift;
        Global.Engine.tenderRB.position += shift;
        Play(turned, "run 1", "click engine south", "run 830");
        Assert.False(Global.Car[0].south);
        Bring(1, Global.Car[1].southCoupler, Global.Engine.northCoupler.transform.position);
        Play(turned, "click car 1 south");
        Assert.Equal(new[] { Global.Car[0], null, Global.Car[1] }, Global.Train.Select(t => t.car));
        // Uncoupling the engine's south end must free both of car 0's couplers, whichever one the
        // turn left facing the engine, and leave Train with two items.
        Play(turned, "click engine south");
        Assert.False(Global.Car[0].SCS.isCoupled || Global.Car[0].NCS.isCoupled);
        Assert.Equal(2, Global.Train.Count);
    }
}

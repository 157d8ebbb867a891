/*
 * Checks Global's rules directly, without building a scene: where the line splits into stations,
 * where engine spots put the tender, and which spots a car's order allows.
 */
using System;
using UnityEngine;
using Xunit;

// Global's statics are shared by every test, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions pass when they are within 0.01 of each other.
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void GetStationSplitsTheLineAtZeroAnd1024()
    {
        // Both ends belong to Laws: 0 and 1024 give Laws, -0.1 gives Keeler and 1024.1 gives Mina.
        Assert.Equal(Global.enumStation.KEELER, Global.GetStation(-0.1f));
        Assert.Equal(Global.enumStation.LAWS, Global.GetStation(0f));
        Assert.Equal(Global.enumStation.LAWS, Global.GetStation(1024f));
        Assert.Equal(Global.enumStation.MINA, Global.GetStation(1024.1f));
    }

    [Fact]
    public void SetEngineLocationPutsTheTenderAlongTheTrack()
    {
        Global.InitializeEngineLocations();
        // Spot 0: -12 degrees, facing north, so the tender is 6.7 towards -X along the turned track.
        double a = 12 * Math.PI / 180;
        Vector3 loco = Global.engineLocations[0].locoLocation;
        Near(loco + new Vector3((float)(-6.7 * Math.Cos(a)), 0f, (float)(-6.7 * Math.Sin(a))), Global.engineLocations[0].tenderLocation);
        // Spot 2, the home spot, puts the tender on TenderHomebase.
        Near(Global.TenderHomebase, Global.engineLocations[2].tenderLocation);
    }

    [Fact]
    public void GetCorrectLocationsGivesTheSpotsOfTheTypeAtTheOrdersStation()
    {
        Global.InitializeCarLocations();
        // Global.Car is replaced by a single box car ordered to Laws, so GetCorrectLocations(0)
        // reads that car.
        Global.Car = new[] { new Global.classCar { type = Global.enumCarType.BOX, station = Global.enumStation.LAWS } };
        Global.GetCorrectLocations(0);
        Assert.Equal(3, Global.Car[0].nlocations);
        // The three box spots at Laws lie 14 apart in x, from 593 down to 565.
        Near(new Vector3(593, Global.RAIL_TOP_Y, 266), Global.Car[0].location[0]);
        Near(new Vector3(579, Global.RAIL_TOP_Y, 266), Global.Car[0].location[1]);
        Near(new Vector3(565, Global.RAIL_TOP_Y, 266), Global.Car[0].location[2]);
    }
}

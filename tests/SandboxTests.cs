/*
 * Drives the sandbox scene with mouse and keyboard commands. A grabbed cube hides the cursor and
 * drops on the clicked ground point, and a second cube follows a held drag. The mine fills over
 * time and pays into a total, and buying a price sets the gems. Pressing C swaps cameras, so a
 * drag turns the view of the new one.
 */
using UnityEngine;
using Xunit;

// The sandbox scene.
public class SandboxTests : GameTest
{
    /// <summary>
    /// Point gives the screen position as x,y text; the comma becomes a space so the command reads
    /// two numbers.
    /// </summary>
    void Mouse(Vector3 world, string button = "")
    {
        Run("mouse " + Point(world).Replace(',', ' ') + " " + button, "wait 0.05");
    }

    [Fact]
    public void SandboxGrabsDragsLooksAroundCyclesCamerasMinesAndPrices()
    {
        Load("Sandbox");
        var cube = Find("Cube").transform;
        Mouse(cube.position, "down");
        Assert.False(Cursor.visible);
        Mouse(cube.position, "up");
        Mouse(new Vector3(-4, 0.5f, 2));
        Mouse(new Vector3(-4, 0.5f, 2), "down");
        Assert.True(Cursor.visible);
        // The dropped cube rests at height 0 within a unit of the clicked point.
        Assert.Equal(0, cube.position.y);
        Assert.True(Vector3.Distance(new Vector3(-4, 0, 2), cube.position) < 1);
        Mouse(new Vector3(-4, 0.5f, 2), "up");

        var dragged = Find("DragCube").transform;
        Mouse(dragged.position, "down");
        Mouse(dragged.position + new Vector3(1, 1, 0), "down");
        Assert.True(Vector3.Distance(new Vector3(3, 1.5f, 0), dragged.position) < 0.5f);
        Mouse(dragged.position, "up");

        Run("wait 1");
        var mined = Text("Mine/gold");
        Run("click CollectGold");
        // One second of waiting has to mine at least 4 gold, and collecting moves all of it to the
        // total.
        Assert.True(int.Parse(mined) >= 4);
        Assert.Equal(mined, Text("Mine/total"));
        Run("click GetPrice/Buy");
        Assert.Equal("150", Text("GetPrice/gems"));

        Run("key C", "wait 0.05");
        Assert.False(Shown("Camera1"));
        var look = Find("Camera2").transform.rotation;
        Run("mouse 100 100", "wait 0.05", "mouse 200 100 down", "wait 0.05", "mouse 200 100 up");
        Assert.NotEqual(look, Find("Camera2").transform.rotation);
    }
}

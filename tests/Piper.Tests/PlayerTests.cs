using System;
using UnityEngine;
using Xunit;

// The player (FirstPersonController) run by the stand-in's player loop from its Input feed, and the Implant Reclaimer's
// crew bios. In the "PiperMain" collection: frames run every live behaviour, so the global PiperMain that other tests
// of the collection leave behind sits these out.
[Collection("PiperMain")]
public class PlayerTests : IDisposable {
    readonly GameObject level = new GameObject("level");
    readonly FirstPersonController player;
    readonly bool piperWasActive;

    /// <summary>
    /// PiperMain is hidden for the test, with its state saved, so its behaviours don't run in these
    /// frames; Dispose restores it.
    /// </summary>
    public PlayerTests() {
        if (PiperMain.p != null) {
            piperWasActive = PiperMain.p.gameObject.activeSelf;
            PiperMain.p.gameObject.SetActive(false);
        }
        box("floor", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        var body = new GameObject("player");
        body.SetActive(false); // woken once its camera is set, as a scene's objects are
        body.AddComponent<CharacterController>();
        var camera = new GameObject("camera");
        camera.transform.SetParent(body.transform, false);
        player = body.AddComponent<FirstPersonController>();
        player.characterCamera = camera.AddComponent<Camera>();
        body.SetActive(true);
    }

    public void Dispose() {
        // The W key is released because the input feed is shared with the collection's other
        // tests.
        InputFeed.SetKey(KeyCode.W, false);
        UnityEngine.Object.DestroyImmediate(player.gameObject);
        UnityEngine.Object.DestroyImmediate(level);
        if (PiperMain.p != null) PiperMain.p.gameObject.SetActive(piperWasActive);
    }

    void box(string name, Vector3 position, Vector3 size) {
        var go = new GameObject(name);
        go.transform.SetParent(level.transform, false);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>
    /// Each RunFrame is one frame; at 120 frames for 2 s, one frame is 1/60 s.
    /// </summary>
    static void frames(int count) {
        for (int i = 0; i < count; i++) PlayerLoopRunner.RunFrame();
    }

    [Fact]
    public void walksForwardUnderInputAndStopsAtAWall() {
        box("wall", new Vector3(0, 2, 5.5f), new Vector3(40, 4, 1)); // its face at z = 5
        InputFeed.SetKey(KeyCode.W, true);
        frames(120); // 2 s at 9 m/s: plenty to reach it
        Vector3 at = player.transform.position;
        Assert.InRange(at.z, 4.4f, 4.5f); // the capsule's radius, 0.5, off the face
        Assert.InRange(at.y, -0.01f, 0.05f);
        Assert.True(player.isGrounded);
        Assert.True(player.IsWalking);

        player.updateRaycast();
        Assert.True(player.raycastHitsCount > 0);
        Assert.Equal("wall", player.raycastHits[0].collider.name);
    }

    [Fact]
    public void mouselookStopsWhileAMenuIsOpen() {
        player.SetMenuState(true);
        InputFeed.MoveMouse(30, 0);
        frames(1);
        // The last argument is the precision: 3 decimal places.
        Assert.Equal(0f, player.transform.eulerAngles.y, 3);

        player.SetMenuState(false);
        InputFeed.MoveMouse(30, 10);
        frames(1);
        Assert.Equal(60f, player.transform.eulerAngles.y, 3); // sensitivity 2
        Assert.Equal(340f, player.characterCamera.transform.eulerAngles.x, 3); // the mouse up: looks up 20 degrees
    }

    [Fact]
    public void inPipeVisionTheBodyStaysAtFakePosition() {
        frames(1);
        Vector3 body = player.transform.position;
        // The body is pinned at its current position; with noclip the view flies off while
        // realPosition stays put.
        player.fakePosition = body;
        player.noclip = true;
        InputFeed.SetKey(KeyCode.W, true);
        frames(30);
        Assert.True(player.transform.position.z > body.z + 3f); // flown off at 9 m/s
        Assert.Equal(body, player.realPosition);

        // a respawn meanwhile takes the body along
        player.setPosition(new Vec3f(2, 0, 2), new Vec3f(0, 90, 0));
        Assert.Equal(new Vector3(2, 0, 2), player.realPosition);
        // After the respawn, returning puts the view back at the respawn point, not at the first
        // pinned position.
        player.returnToFakePosition();
        Assert.Equal(new Vector3(2, 0, 2), player.transform.position);
        Assert.Equal(player.transform.position, player.realPosition);
    }

    [Fact]
    public void aCrewNumberAlwaysGivesTheSameBio() {
        // The same seed always gives the same number, within 1 to 5,000,000,000.
        ulong number = CrewGenerator.RandomCrewNumber(12345);
        Assert.Equal(number, CrewGenerator.RandomCrewNumber(12345));
        Assert.InRange(number, 1UL, 5000000000UL);

        CrewBio bio = CrewGenerator.Generate(number), again = CrewGenerator.Generate(number), next = CrewGenerator.Generate(number + 1);
        Assert.Equal((bio.name, bio.gender, bio.birthdate, bio.age, bio.siblings, bio.job),
            (again.name, again.gender, again.birthdate, again.age, again.siblings, again.job));
        Assert.NotEqual((bio.name, bio.birthdate, bio.job), (next.name, next.birthdate, next.job));

        // the age is counted to the departure, 2080.11.3
        int[] born = Array.ConvertAll(bio.birthdate.Split('.'), int.Parse);
        // The age is the difference in years, less one when the birthday falls after the departure
        // day. Worked: born in month 12, or in month 11 after day 3, gives one year less.
        Assert.Equal(2080 - born[0] - (born[1] > 11 || born[1] == 11 && born[2] > 3 ? 1 : 0), bio.age);
    }
}

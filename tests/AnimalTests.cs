/*
 * Drives a Session frame by frame to check the animals: the show_animals parameter, chickens that
 * walk paths between border points of the path graph, pause and change speed, and sprite flocks
 * that cycle their frames while they move. Each "wait 0.0166667" is one frame at 60 frames per
 * second. Walk records the chicken's position on every frame, and WalkUntil steps frames until a
 * condition holds. A hidden chicken sits below y = -5, so "y > -5" is used throughout as the sign
 * that it is out and walking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class AnimalTests
{
    [Fact]
    public void ShowAnimalsParameterShowsAndHidesThem()
    {
        var session = new Session();
        Assert.Equal("animals: hidden", session.Line("animals:"));
        session.Do("set show_animals true", "wait 0.0166667");
        Assert.Equal("animals: shown", session.Line("animals:"));
        session.Do("set show_animals false", "wait 0.0166667");
        Assert.Equal("animals: hidden", session.Line("animals:"));
    }

    /// <summary>
    /// Runs frames while the chicken walks. Its paths are searched on a worker thread, so a
    /// chicken that stands still is given real time to get its path.
    /// </summary>
    static List<Vector3> Walk(Session session, Chicken chicken, int frames, List<Vector3> forwards = null)
    {
        var positions = new List<Vector3>();
        for (int i = 0; i < frames; i++)
        {
            Vector3 before = chicken.transform.position;
            session.Do("wait 0.0166667");
            if (chicken.animator.GetBool("Walking") && chicken.transform.position == before)
            {
                Thread.Sleep(1);
            }
            positions.Add(chicken.transform.position);
            forwards?.Add(chicken.transform.forward);
        }
        return positions;
    }

    /// <summary>
    /// Steps one frame at a time until the condition holds. It gives up after 1000 frames, about 17
    /// seconds of game time, and the assertion then fails.
    /// </summary>
    static void WalkUntil(Session session, Chicken chicken, System.Func<bool> condition)
    {
        for (int i = 0; i < 1000 && !condition(); i++)
        {
            Walk(session, chicken, 1);
        }
        Assert.True(condition());
    }

    [Fact]
    public void ChickensWalkBorderToBorderPathsAtTheirSpeedFacingAhead()
    {
        var session = new Session();
        Chicken chicken = session.Scene.chickens[0];
        session.Do("set show_animals true", "wait 0.0166667");
        // Waits for the chicken to come up from its hidden depth onto its first path.
        WalkUntil(session, chicken, () => chicken.transform.position.y > -5);
        Vector3[] borders = session.Scene.pathGraph.GetComponentsInChildren<Point>().Where(p => p.border).Select(p => p.transform.position).ToArray();
        Assert.Equal(0, chicken.transform.position.y, 3);
        // It has left its starting border point by more than half a unit, so it is walking and not
        // just placed.
        Assert.True(borders.Min(b => Vector3.Distance(b, chicken.transform.position)) > 0.5f);
        Assert.True(chicken.animator.GetBool("Walking"));

        var forwards = new List<Vector3>();
        List<Vector3> positions = Walk(session, chicken, 30, forwards);
        float speed = chicken.path.speed * chicken.path.speedMultiplier;
        // Thirty samples span 29 frame steps, so 29/60 ≈ 0.483 s. The straight-line distance over
        // that time must be 80% to 101% of the speed times its multiplier; the lower bound leaves
        // room for curves that shorten the chord.
        Assert.InRange(Vector3.Distance(positions[0], positions[29]) / (29 / 60f), 0.8f * speed, 1.01f * speed);
        // The facing at frame 10 must point within 5 degrees of the step taken from frame 10 to
        // frame 11.
        Assert.True(Vector3.Angle(forwards[10], positions[11] - positions[10]) < 5);

        // At speed 20 every frame covers a much longer step, so over 300 frames the chicken
        // finishes several paths.
        chicken.path.speed = 20;
        positions = Walk(session, chicken, 300);
        // A move of more than 1.5 units in one frame is a jump to a new path, not a step along
        // one.
        int[] jumps = Enumerable.Range(1, positions.Count - 1).Where(i => Vector3.Distance(positions[i - 1], positions[i]) > 1.5f).ToArray();
        Assert.True(jumps.Length >= 2);
        // Every jump must start within one unit of a border point, that is, from the end of a
        // path.
        Assert.All(jumps, i => Assert.True(borders.Min(b => Vector3.Distance(b, positions[i - 1])) < 1));
    }

    [Fact]
    public void ChickensPauseWithTheirWalkStoppedThenGoOnAtANewSpeed()
    {
        var session = new Session();
        Chicken chicken = session.Scene.chickens[0];
        // Equal minimum and maximum times make both the walk before a pause and the pause itself
        // last exactly 0.5 s.
        chicken.minTimeBeforePause = chicken.maxTimeBeforePause = 0.5f;
        chicken.minPauseTime = chicken.maxPauseTime = 0.5f;
        chicken.minSpeed = 1;
        chicken.maxSpeed = 5;
        session.Do("set show_animals true", "wait 0.0166667");
        WalkUntil(session, chicken, () => chicken.transform.position.y > -5);
        WalkUntil(session, chicken, () => !chicken.animator.GetBool("Walking"));
        float multiplier = chicken.path.speedMultiplier;
        List<Vector3> paused = Walk(session, chicken, 20);
        // Twenty paused frames leave the chicken exactly where it was.
        Assert.Equal(paused[0], paused[19]);
        WalkUntil(session, chicken, () => chicken.animator.GetBool("Walking"));
        // The speed multiplier is drawn again when the walk resumes, and the animator receives the
        // same value.
        Assert.NotEqual(multiplier, chicken.path.speedMultiplier);
        Assert.Equal(chicken.path.speedMultiplier, chicken.animator.GetFloat("SpeedMultiplier"));
        List<Vector3> walking = Walk(session, chicken, 10);
        Assert.NotEqual(walking[0], walking[9]);

        // Hidden during a pause, which stops the pause, then shown again: it walks on.
        WalkUntil(session, chicken, () => !chicken.animator.GetBool("Walking"));
        session.Do("set show_animals false", "wait 0.1", "set show_animals true", "wait 0.0166667");
        // Hiding sends the chicken back below the scene. Showing it again brings it out, and it
        // walks on.
        Assert.True(chicken.transform.position.y < -5);
        WalkUntil(session, chicken, () => chicken.transform.position.y > -5);
    }

    [Fact]
    public void SpritesCycleAndFlyWhileKeepingTheirTilt()
    {
        var session = new Session();
        // Waits 0.1 s so the sprites start; the flock's start position is taken after that.
        session.Do("set show_animals true", "wait 0.1");
        Spriteanimation bird = session.Scene.sprites[0];
        Transform flock = bird.transform.parent;
        Vector3 start = flock.position;
        var seen = new HashSet<Sprite>();
        for (int i = 0; i < 30; i++)
        {
            session.Do("wait 0.0166667");
            seen.Add(bird.GetComponent<SpriteRenderer>().sprite);
        }
        // Thirty frames, half a second, must show every sprite of the bird's cycle.
        Assert.Equal(bird.sprites.ToHashSet(), seen);
        // Over those 30 frames, 0.5 s, the flock moves 0.5 units, checked to one decimal place.
        Assert.Equal(0.5f, Vector3.Distance(start, flock.position), 1);
        // Turning the flock about the world vertical must not change the bird's own facing. After
        // one frame it again faces forward tilted 15 degrees about x, within 0.001.
        flock.Rotate(Vector3.up, 40, Space.World);
        session.Do("wait 0.0166667");
        Vector3 tilt = Quaternion.Euler(15, 0, 0) * Vector3.forward;
        Assert.True(Vector3.Distance(tilt, bird.transform.forward) < 1e-3f);
    }
}

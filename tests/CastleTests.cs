/*
 * Plays the castle round through a Session. A castle is built and allows firing after about 1.6 s,
 * and holding each bound of the arm movement lights a cannon's wick and fires it at a castle
 * block. Balls explode and are removed, and ten shots knock the castle down, so the destroyed
 * count rises, fireworks play and a new castle rises. Cannons and balls are reached through static
 * members of Canon and through scene searches, so each test starts from a fresh Session and looks
 * up the new balls right after firing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CastleTests
{
    /// <summary>
    /// Starts a session and checks that firing is refused until the castle has stood for 1.6 s.
    /// </summary>
    static Session CastleStanding()
    {
        var session = new Session();
        Assert.False(CastleBuilder.Instance.FireAllowed());
        session.Do("wait 1.6");
        Assert.True(CastleBuilder.Instance.FireAllowed());
        return session;
    }

    /// <summary>
    /// Only castle blocks above y = 10 that are almost still, moving slower than 1, count as
    /// targets, sorted lowest first.
    /// </summary>
    static GameObject[] StillTargets() => GameObject.FindGameObjectsWithTag("Destructible")
        .Where(b => b.transform.position.y > 10 && b.GetComponent<Rigidbody>().velocity.magnitude < 1).OrderBy(b => b.transform.position.y).ToArray();

    [Fact]
    public void HeldBoundsLightTheWickAndFireTheNextCannonAtTheCastle()
    {
        Session session = CastleStanding();
        // A zero sustain duration fires as soon as a bound is reached.
        session.Do("set sustain_duration 0", "connect");
        session.Calibrate();
        session.PlaceElbow();
        session.TurnTo(30);
        // The two rounds check that cannons alternate, left first and then right.
        foreach (bool left in new[] { true, false })
        {
            // Reaching the 45 degree maximum lights the wick of the next cannon, so its particles,
            // wick sound and reload sound all play.
            session.TurnTo(45);
            Canon next = Canon.GetCurrentCannon();
            Assert.Equal(left, next.left);
            Assert.True(next.canonParticleSystem.isPlaying && next.audioSource_CannonWick.isPlaying && next.audioSource_CannonReloaded.isPlaying);

            GameObject[] targets = StillTargets();
            // Going back to the minimum for one frame fires that cannon.
            session.TurnTo(10, 1 / 60f);
            Rigidbody ball = Object.FindObjectsOfType<Canon_Ball>().Last().GetComponent<Rigidbody>();
            Assert.Equal(100, ball.velocity.magnitude, 3);
            // The target picked is the still block whose direction from the cannon's mouth is
            // closest to the ball's flight.
            GameObject aimed = targets.OrderBy(t => Vector3.Angle(ball.velocity, t.transform.position - next.canonPoint.position)).First();
            Assert.True(Vector3.Angle(ball.velocity, aimed.transform.position - next.canonPoint.position) < 0.1f);
            // The aimed block must lie between 60% and 85% of the height-sorted list. With 21
            // targets, that is from index 12 to index 17.
            Assert.InRange(aimed.transform.position.y, targets[(int)(0.6f * (targets.Length - 1))].transform.position.y,
                targets[Mathf.CeilToInt(0.85f * (targets.Length - 1))].transform.position.y);
            Assert.Same(next, Canon.canons[Canon.lastCanonFired]);
            Assert.True(next.audioSource_CannonFire.isPlaying);
            // Firing puts out every wick.
            Assert.DoesNotContain(Canon.canons, canon => canon.canonParticleSystem.isPlaying);
        }

        // Once a ball flies, its speed is scaled at random.
        var speeds = new List<float>();
        for (int shot = 0; shot < 5; shot++)
        {
            Canon_Ball[] before = Object.FindObjectsOfType<Canon_Ball>();
            Canon.FireRandomCanon();
            // The new ball is the one that was not there before firing.
            Rigidbody ball = Object.FindObjectsOfType<Canon_Ball>().Except(before).Single().GetComponent<Rigidbody>();
            session.Do("wait 0.0166667");
            speeds.Add(ball.velocity.magnitude);
        }
        // After one frame the speeds stay between 74 and 126, around the 100 given at launch, and
        // they differ between shots.
        Assert.All(speeds, speed => Assert.InRange(speed, 74, 126));
        Assert.True(speeds.Max() - speeds.Min() > 1);
    }

    /// <summary>
    /// Finds the explosion by the name of the audio source object it creates; it returns null once
    /// that object is gone.
    /// </summary>
    static GameObject Explosion() =>
        Object.FindObjectsOfType<AudioSource>().Select(source => source.gameObject).FirstOrDefault(o => o.name == "ExplosionSource");

    [Fact]
    public void BallsExplodeOnceThenGoAndTheKillZoneRemovesFallenBlocks()
    {
        Session session = CastleStanding();
        Canon.FireRandomCanon();
        Canon_Ball ball = Object.FindObjectsOfType<Canon_Ball>().Single();
        // Polls for up to 3 s, in 0.05 s steps, until the ball hits the castle.
        for (int i = 0; i < 60 && !Explosion(); i++)
        {
            session.Do("wait 0.05");
        }
        Assert.True(Explosion());
        // Held in place, so that it does not fall out of the scene once its collider is gone.
        ball.GetComponent<Rigidbody>().isKinematic = true;
        session.Do("wait 0.1");
        AudioSource explosion = Explosion().GetComponent<AudioSource>();
        Assert.Same(ball.explosionClip, explosion.clip);
        Assert.True(explosion.isPlaying);
        // On exploding, the ball turns into a destructible with a collider of radius 2. That
        // collider is removed again within half a second.
        Assert.Equal("Destructible", ball.gameObject.tag);
        Assert.Equal(2, ball.GetComponent<SphereCollider>().radius);
        session.Do("wait 0.5");
        Assert.Null(ball.GetComponent<Collider>());
        // One hit makes only one explosion.
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), source => source.gameObject.name == "ExplosionSource");
        session.Do("wait 2.5");
        Assert.False(Explosion());
        Assert.True(ball);
        session.Do("wait 7");
        // The ball is still there 3.1 s after the explosion is seen and is destroyed by 10.1 s.
        Assert.False(ball);

        Canon.FireRandomCanon();
        ball = Object.FindObjectsOfType<Canon_Ball>().Single();
        // A ball below y = -10 is removed within one short wait.
        ball.transform.position = new Vector3(0, -11, 0);
        session.Do("wait 0.05");
        Assert.False(ball);

        GameObject block = StillTargets().First();
        // A block moved far from the castle and pushed down is also removed within half a second.
        block.transform.position = new Vector3(0, 0, 40);
        block.GetComponent<Rigidbody>().AddForce(Vector3.down, ForceMode.VelocityChange);
        session.Do("wait 0.5");
        Assert.False(block);
    }

    [Fact]
    public void TenShotsDestroyTheCastleAndANewOneIsBuilt()
    {
        Session session = CastleStanding();
        session.Do("set enable_fireworks true");
        Fireworks fireworks = session.Scene.fireworks;
        for (int shot = 0; shot < 10; shot++)
        {
            // Ten shots are fired at once. The castle counts as destroyed between 2.9 and 3.05 s
            // later.
            Canon.FireRandomCanon();
        }
        session.Do("wait 2.9");
        Assert.Null(session.Result("destroyed_castles"));
        session.Do("wait 0.15");
        Assert.Equal("1", session.Result("destroyed_castles"));
        Assert.Equal("castles: 1", session.Line("castles:"));
        Assert.False(CastleBuilder.Instance.FireAllowed());
        Assert.False(fireworks.victorySource.isPlaying);
        // The victory sound starts within the next 0.3 s, not at the moment of destruction.
        session.Do("wait 0.3");
        Assert.True(fireworks.victorySource.isPlaying);
        Assert.All(fireworks.mainParticleSystems, system => Assert.True(system.isPlaying));
        // The fallen castle is shrinking, with its scale somewhere between 0.2 and 0.8.
        Assert.InRange(CastleBuilder.Instance.transform.localScale.x, 0.2f, 0.8f);
        CastleBuilder.SpawnCastle();
        bool boomed = false;
        // Waits up to 4 s for the new castle to allow firing, noting whether the boom sound played
        // in the meantime.
        for (int i = 0; i < 40 && !CastleBuilder.Instance.FireAllowed(); i++)
        {
            session.Do("wait 0.1");
            boomed |= fireworks.boomSource.isPlaying;
        }
        Assert.True(boomed);
        Assert.True(CastleBuilder.Instance.FireAllowed());
        // A freshly built castle has four children at full scale, more than ten still blocks, and
        // a brick colour taken from its list.
        Assert.Equal(4, CastleBuilder.Instance.transform.childCount);
        Assert.Equal(Vector3.one, CastleBuilder.Instance.transform.localScale);
        Assert.True(StillTargets().Length > 10);
        Assert.Contains(CastleBuilder.Instance.brick0Material.color, CastleBuilder.Instance.brick0Colors);
    }

    [Fact]
    public void TheAnalyserFiresAtItsPaceAndScaleWhileFiringIsAllowed()
    {
        var session = new Session();
        // The time scale is still 1 at 0.5 s and is 5 by 1.7 s. No ball is out at 3.2 s, and
        // exactly one is out by 4.2 s.
        session.Do("analyse 1 y", "analyse 2 5", "wait 0.5");
        Assert.Equal(1, Time.timeScale);
        session.Do("wait 1.2");
        Assert.Equal(5, Time.timeScale);
        session.Do("wait 1.5");
        Assert.Empty(Object.FindObjectsOfType<Canon_Ball>());
        session.Do("wait 1");
        Assert.Single(Object.FindObjectsOfType<Canon_Ball>());
    }
}

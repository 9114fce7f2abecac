/*
 * Tests rules that run without a full session: Hysteresis, the order in which cannons fire, path
 * search on a small graph, and the text validators used by the input samples. Scene objects are
 * created inside Engine.Load, and PathGraph.Init is called after that, so the points and links
 * exist before the graph reads them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void HysteresisAnswersForTheValueJustSet()
    {
        // Setting the values 10, 19, 20 and 11 in turn gives true at 10, still true at 19, false
        // at 20, and still false at 11. The answer only changes at a bound, not on crossing back
        // between them.
        var hysteresis = new Hysteresis<float>(10, 20, 180);
        hysteresis.Value = 10;
        Assert.True(hysteresis.IsTrue);
        hysteresis.Value = 19;
        Assert.True(hysteresis.IsTrue);
        hysteresis.Value = 20;
        Assert.False(hysteresis.IsTrue);
        hysteresis.Value = 11;
        Assert.False(hysteresis.IsTrue);
    }

    /// <summary>
    /// Builds one cannon per side given, sorts them and returns their left flags in firing order.
    /// The hash-ordered comparison checks that sorting only reorders the same cannons.
    /// </summary>
    static List<bool> SortedSides(params bool[] sides)
    {
        Engine.Load(() =>
        {
            // The cannon list is static, so it is cleared before the new cannons register.
            Canon.canons.Clear();
            foreach (bool left in sides)
            {
                new GameObject("Canon").AddComponent<Canon>().left = left;
            }
        });
        List<Canon> all = Canon.canons.ToList();
        Canon.SortCanonLeftRightSequence();
        Assert.Equal(all.OrderBy(c => c.GetHashCode()), Canon.canons.OrderBy(c => c.GetHashCode()));
        return Canon.canons.Select(c => c.left).ToList();
    }

    [Fact]
    public void CannonsAlternateFromTheLargerSideAndTheOtherSideFillsIn()
    {
        // Two of each alternate, starting left. Three left and one right give left, right, left,
        // left. Three right and one left give right, left, right, right.
        Assert.Equal(new[] { true, false, true, false }, SortedSides(false, false, true, true));
        Assert.Equal(new[] { true, false, true, true }, SortedSides(true, true, false, true));
        Assert.Equal(new[] { false, true, false, false }, SortedSides(false, true, false, false));
    }

    /// <summary>
    /// Builds A - M - B with the given link directions; only A and B can be border points.
    /// </summary>
    static (PathGraph graph, Point a, Point m, Point b) Graph(PathGraph.Link.Direction am, PathGraph.Link.Direction mb, bool borders = true)
    {
        PathGraph graph = null;
        Point a = null, m = null, b = null;
        Engine.Load(() =>
        {
            graph = new GameObject("Graph").AddComponent<PathGraph>();
            Point MakePoint(string name, bool border)
            {
                var point = new GameObject(name).AddComponent<Point>();
                point.transform.SetParent(graph.transform);
                point.border = border;
                return point;
            }
            a = MakePoint("A", borders);
            m = MakePoint("M", false);
            b = MakePoint("B", borders);
            graph.links.Add(new PathGraph.Link(a, m, am));
            graph.links.Add(new PathGraph.Link(m, b, mb));
        });
        // Init runs after Load, so the points are already in the scene.
        graph.Init();
        return (graph, a, m, b);
    }

    [Fact]
    public void PathsJoinTwoBorderPointsAlongAllowedLinks()
    {
        // The ends are drawn at random, and may draw the same border point, which has no path.
        var both = Graph(PathGraph.Link.Direction.Both, PathGraph.Link.Direction.Both);
        List<List<Point>> paths = Enumerable.Range(0, 40).Select(_ => both.graph.ComputePath()).Where(p => p != null).ToList();
        Assert.Contains(paths, p => p.SequenceEqual(new[] { both.a, both.m, both.b }));
        Assert.Contains(paths, p => p.SequenceEqual(new[] { both.b, both.m, both.a }));
        Assert.All(paths, p => Assert.Equal(3, p.Count));

        // With both links running only from A to B, every path found goes A, M, B.
        var oneWay = Graph(PathGraph.Link.Direction.AB, PathGraph.Link.Direction.AB);
        paths = Enumerable.Range(0, 40).Select(_ => oneWay.graph.ComputePath()).Where(p => p != null).ToList();
        Assert.NotEmpty(paths);
        Assert.All(paths, p => Assert.Equal(new[] { oneWay.a, oneWay.m, oneWay.b }, p));

        // With no border points, there are no ends to join.
        Assert.Null(Graph(PathGraph.Link.Direction.Both, PathGraph.Link.Direction.Both, false).graph.ComputePath());

        // A path that finds no way through has no spline, and says so once the search is over.
        Path path = Graph(PathGraph.Link.Direction.AB, PathGraph.Link.Direction.BA).graph.gameObject.AddComponent<Path>();
        // A to M is allowed, but the M–B link only runs from B to M, so neither border point can
        // reach the other. The path reads the graph from its own object.
        path.graph = path.GetComponent<PathGraph>();
        path.GeneratePath(false);
        // Polls up to 200 times, 5 ms apart, stepping the engine each time, while the state is
        // still Initializing.
        for (int i = 0; i < 200 && path.Compute(0, out _, out _) == Path.ComputeState.Initializing; i++)
        {
            Thread.Sleep(5);
            Engine.Step();
        }
        Assert.Equal(Path.ComputeState.NoSpline, path.Compute(0, out _, out _));
    }

    static string Type(TMP_InputValidator validator, string characters)
    {
        // The text and caret start empty and are passed by reference, so each character is
        // validated against everything typed before it.
        string text = "";
        int pos = 0;
        foreach (char ch in characters)
        {
            validator.Validate(ref text, ref pos, ch);
        }
        return text;
    }

    [Fact]
    public void ValidatorsFormatDigitsAndRefuseLetters()
    {
        Assert.Equal("(555) 123-4567", Type(new TMP_PhoneNumberValidator(), "5551234567"));
        // The letter is refused, and the digit after it is still placed in the format.
        Assert.Equal("(555) 1", Type(new TMP_PhoneNumberValidator(), "555a1"));
        Assert.Equal("12", Type(new TMP_DigitValidator(), "1x2"));
    }
}

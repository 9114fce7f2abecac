using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

/// <summary>
/// Generation d'une courbe réalisé à partir d'un path sur le PathGraph
/// </summary>
public class Path : MonoBehaviour
{
    public enum ComputeState
    {
        NoSpline,
        Ended,
        Compute,
        Initializing
    }

    // On récupère le PathGraph pour y puiser des données
    public PathGraph graph;

    // Spline générée
    private Spline spline;

    // Variable de progression sur la spline
    private float currentPosition;

    // Vitesse de déplacement sur la spline
    public float speed = 1f;
    public float speedMultiplier = 1f;
    private float splineLength = 0;

    private bool ended = false;
    private bool initializing = false;



    /// <summary>
    /// Advances along the spline by deltatime and reports the position and heading. While nothing
    /// is computed, the position defaults to 10 units below the origin and the heading to forward.
    /// </summary>
    public ComputeState Compute(float deltatime, out Vector3 position, out Vector3 direction)
    {
        position = new Vector3(0, -10.0f, 0);
        direction = Vector3.forward;

        if(initializing)
        {
            return ComputeState.Initializing;
        }

        if(!ended)
        {
            if(spline != null)
            {
                // Met à jour la position du bonhomme sur la spline
                float meterBySeconds = speed * speedMultiplier * (1/splineLength);
                currentPosition += deltatime * meterBySeconds;

                // Past 1 the position is not evaluated, so the default below-ground position is
                // returned on the final step.
                if (currentPosition <= 1)
                    position = spline.EvaluatePosition(currentPosition);

                // Samples one step ahead for the heading. Near the end the heading stays forward.
                float nextPosition = currentPosition + deltatime * meterBySeconds;
                if (nextPosition <= 1)
                    direction = ((Vector3)spline.EvaluatePosition(nextPosition) - position).normalized;

                if(currentPosition > 1)
                {
                    ended = true;
                    return ComputeState.Ended;
                }

                return ComputeState.Compute;
            }

            return ComputeState.NoSpline;
        }

        return ComputeState.Ended;
    }

    /// <summary>
    /// calcul de la position dans le graphe
    /// </summary>
    public void GeneratePath(bool randomPos = true)
    {
        // Flags initializing before the coroutine starts so Compute reports Initializing until the
        // spline is ready.
        initializing = true;
        ended = false;
        currentPosition = 0;
        if (randomPos)
        {
            // A random start between 10% and 90% places the mover partway along the new spline.
            currentPosition = UnityEngine.Random.Range(0.1f, 0.9f);
        }
        StartCoroutine(GeneratePathCoroutine());
    }

    /// <summary>
    /// Generate the path asynchronously
    /// </summary>
    private IEnumerator GeneratePathCoroutine()
    {
        yield return new WaitUntil(()=>{return graph.IsInit();});
        // Path search runs on a worker thread. It reads only lists and Point references filled by
        // Init, which is why the coroutine waits for IsInit first.
        Task<List<Point>> task = Task.Run(()=>{return graph.ComputePath(20);});
        yield return new WaitUntil(()=>{return task.IsCompleted;});
        // ComputePath returns null when it finds no path: the spline is then kept as it was.
        if (task.Result != null)
            GenerateSpline(task.Result);
        initializing = false;
    }

    /// <summary>
    /// Génère la courbe à partir d'une liste de points
    /// https://programmer.ink/think/recited-that-it-is-the-exclusive-top-story-of-unity-the-world.html <-- unityspline mathématique derrière
    /// </summary>
    private void GenerateSpline(List<Point> points)
    {
        // On peut résumer la modification de la trajectoire du GameObject en une interpolation complexe de coordonnées qui varient dans le temps.
        // En mathématiques, ceci s’appelle un Spline.
        // Un Spline nous permet de définir des points de contrôle pour tracer un beau trajet fluide et des rotations. Tous les objets qui gèrent la présence d’un Spline sont définis par un tableau contenant
        // un ensemble de ces points de contrôle appelé knot. Une courbe suit la direction de la tangent au knot le plus proche. La position de la tangent par rapport au point de contrôle est définie par le mode de la tangente.

        spline = new Spline();

        // Génération de la liste de knots
        var knots = new BezierKnot[points.Count];
        // Knots take world positions captured at generation time, so moving points later does not
        // alter this spline.
        for (int i = 0; i < points.Count; i++)
        {
            knots[i] = new BezierKnot(points[i].transform.position);
        }

        spline.Knots = knots;
        spline.SetTangentMode(TangentMode.AutoSmooth);

        // Calcul de la longueur de la courbe une fois à sa génération (pour évaluer la vitesse du path à la mise à jour)
        splineLength = spline.GetLength(); 
    }
}

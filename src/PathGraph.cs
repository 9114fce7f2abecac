using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Main class of the mediakinesis origamy to path looking
/// </summary>
public class PathGraph : MonoBehaviour
{
    [System.Serializable]
    public class Link
    {
        /// <summary>
        /// Direction constraint of link
        /// </summary>
        [System.Serializable]
        public enum Direction
        {
            Both,
            AB, // A --> B
            BA // B --> A
        }

        public Link(Point pointA, Point pointB, Direction direction)
        {
            this.pointA = pointA;
            this.pointB = pointB;
            this.direction = direction;
        }

        public bool ContainPoint(Point point)
        {
            // Returns whether the point is either end of the link.
            return point.Equals(pointA) || point.Equals(pointB);
        }

        public bool Is(Point pA, Point pB, bool exact = false)
        {
            if(exact)
            {
                return pA.Equals(pointA) && pB.Equals(pointB);
            }
            return pA.Equals(pointA) && pB.Equals(pointB) || pA.Equals(pointB) && pB.Equals(pointA);
        }

        /// <summary>
        /// Returns the opposite end only if the link's direction allows travel from this point.
        /// Both-way links always pass, provided the point belongs to the link.
        /// </summary>
        public bool CanGoToOther(Point point, out Point otherPoint)
        {
            bool success = false;
            otherPoint = null;

            if(direction == Direction.Both)
            {
                success = true;
                otherPoint = OtherPoint(point);
            }
            else if(point.Equals(pointA) && direction == Direction.AB)
            {
                otherPoint = pointB;
                success = true;
            }
            else if(point.Equals(pointB) && direction == Direction.BA)
            {
                otherPoint = pointA;
                success = true;
            }

            return success;
        }

        public Point OtherPoint(Point point)
        {
            if (point.Equals(pointA)) return pointB;
            else if (point.Equals(pointB)) return pointA;
            return null;
        }

        public bool Valid()
        {
            // True for a link between two distinct points.
            return pointA != null && pointB != null && !pointA.Equals(pointB);
        }

        public override string ToString()
        {
            string d = direction == Direction.Both ? "---" : direction == Direction.AB ? "-->" : "<--";
            return "Link : " + pointA.name + " " + d + " " + pointB.name;
        }

        public Point pointA, pointB;
        public Direction direction;
    }

    private bool init = false;
    private List<Point> borderPoints;
    private List<Point> points;

    /// <summary>
    /// Initialize all the lists of points and borderpoint
    /// </summary>
    public void Start()
    {
        Init();
    }

    public void Init()
    {
        points = transform.GetComponentsInChildren<Point>().ToList();
        // Border points are the only candidates for path ends.
        borderPoints = points.Where(p => p.border).ToList();
        init = true;
    }

    /// <summary>
    /// Calcul du path sur le graph
    /// ATTENTION, c'est une fonction simple dans le sens où elle ne contrôle les intersections de chemin
    /// </summary>
    public List<Point> ComputePath(int pathLimit = 20)
    {
        System.Random random = new System.Random(System.Guid.NewGuid().GetHashCode());
        // An empty border list would make the index picks below fail.
        if (borderPoints.Count <= 0) // Panic 
        {
            Debug.LogWarning("[PathGraph] No border points.");
            return null;
        }

        // Choix de deux point de départ et d'arrivé
        int endIndex = 0;
        int startIndex = 0;

        // Choix du point d'arrivée, puis d'un point de départ différent
        if (borderPoints.Count > 1)
        {
            // Indiquer si le point A et le point B sont différents à 10 essais
            int maxAttempts = 10;
            int numAttempt = 0;
            endIndex = random.Next(0, borderPoints.Count);
            do
            {
                startIndex = random.Next(0, borderPoints.Count);
                numAttempt++;

            } while (endIndex == startIndex && numAttempt < maxAttempts);
        }

        // Calcul d'une liste de chemin à l'aide des points sélectionnés
        List<Point> result = ComputePathRecursive(borderPoints[endIndex], borderPoints[startIndex], null, 0, pathLimit);

        if (result == null)
        {
            Debug.LogWarning("[PathGraph] No path found.");
            return null;
        }

        // Check validity
        if (!borderPoints[endIndex].Equals(result[result.Count - 1]))
        {
            Debug.LogWarning("[PathGraph] path does not end by the wanted ending.");
        }

        return result;
    }

    /// <summary>
    /// path finding method that autorise a little backtracking 
    /// </summary>
    private List<Point> ComputePathRecursive(
        Point endPoint, 
        Point current,
        Point last = null,
        int count = 0,
        int limit = 20
    )
    {
        if (current == null) return null; // Ne doit JAMAIS ARRIVER !

        // The depth limit bounds both path length and recursion. Branches longer than the limit
        // yield null.
        if (count >= limit) return null; // Si on atteint la limite du path, on renvoit null

        List<Point> result = new List<Point> { current }; // Sinon, decide compute to points based on current


        // count > 0 lets the search leave its start even when the start equals the end.
        if (current.Equals(endPoint) && count > 0) return result; // Si on est arrivé sur le endPoint et qu'on a plus execute la méthode une fois, alors on renvoit le result

        // Border points other than the goal are dead ends once the walk has left the start.
        if (current.border && count > 0) return null; // Sinon si, la position courante est une position de bord alors on renvoit null

        // Autrement, on check les liens d'un point
        List<Point> neighbors = GetPointLinked(current, true);

        // Il faut un random dans l'ordre du parcours des points du plus opti au plus osef (pour répartir la génération des path sur tout le domaine possible des paths)
        Shuffle(neighbors);

        List<Point> neighborsPath = null;
        for (int i = 0; i < neighbors.Count && neighborsPath == null; i++)
        {
            // Empêche de retourner en arriere, pendant une recursion, mais on prévoit le fait subbtil au lancement de la fonction avec last = null
            if (!neighbors[i].Equals(last)) 
            {
                neighborsPath = ComputePathRecursive(endPoint, neighbors[i], current, count + 1, limit);
            }
        }

        // Si le backtracking se résume à un path null, alors on renvoit null
        if (neighborsPath == null)
        {
            result = null;
        }
        else // Sinon, on ajoute les neighborsPath au result actuel
        {
            result.AddRange(neighborsPath);
        }

        return result;
    }

    /// <summary>
    /// Shuffle algorithm, to pick a random neighborg for path generation
    /// </summary>
    public static void Shuffle<T>(List<T> list)
    {
        // A Fisher-Yates shuffle: each pass swaps a random element from 0 to n into slot n.
        System.Random rand = new System.Random(System.Guid.NewGuid().GetHashCode());
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int i = rand.Next(n + 1);
            T value = list[i];
            list[i] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Return all the link containing specified point
    /// </summary>
    public List<Link> GetPointLinks(Point point)
    {
        return links.FindAll(t => { return t.ContainPoint(point); });
    }

    /// <summary>
    /// Return all the point that the specified point is linked to
    /// </summary>
    public List<Point> GetPointLinked(Point point, bool accessibleOnly = true)
    {
        // Visits every link, so the cost is linear in the link count for each step of the search.
        List<Link> linksPoint = links.FindAll(t => { return t.ContainPoint(point); });

        List<Point> result = new List<Point>();
        foreach (Link link in linksPoint)
        {
            if (accessibleOnly)
            {
                if (link.CanGoToOther(point, out Point pointLinked))
                {
                    result.Add(pointLinked);
                }
            }
            else
            {
                // Ignores direction, returning every neighbour.
                result.Add(link.OtherPoint(point));
            }
        }

        return result;
    }

    public bool LinkAlreadyExist(Point pointA, Point pointB, out Link existingLink)
    {
        existingLink = null;

        // Direction-insensitive: A-B and B-A count as the same link.
        for (int i = 0; i < links.Count && existingLink == null; ++i)
        {
            if (links[i].Is(pointA, pointB))
            {
                existingLink = links[i];
            }
        }

        return existingLink != null;
    } 

    /// <summary>
    /// Return all the points of the graph
    /// </summary>
    public List<Point> GetPoints()
    {
        // In the editor the children are re-read each call, so the list works before Init and
        // reflects edits.
        if(Application.isEditor)
        {
            return GetComponentsInChildren<Point>().ToList();
        }
        return points;
    }

    /// <summary>
    /// Return true if the graph is already initialized
    /// </summary>
    public bool IsInit()
    {
        return init;
    }

    [SerializeField]
    public List<Link> links = new List<Link>();
}

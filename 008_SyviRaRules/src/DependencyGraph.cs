/*
 * Keeps a directed graph of variables with each edge stored twice: forward in _dependencies (what
 * a variable reads) and backward in _dependents (who reads it). AddVariable and AddDependency give
 * both maps the same keys, which lets TopologicalSort and DetectCycles index _dependencies
 * directly while GetTransitiveDependents walks _dependents. The sort and the cycle search share
 * one depth-first pattern, where a visiting set marks the current path and a visited set marks
 * finished nodes.
 */
namespace SyviRa.Rules;

public class DependencyGraph
{
    private readonly Dictionary<string, HashSet<string>> _dependencies = [];
    private readonly Dictionary<string, HashSet<string>> _dependents = [];

    public void AddVariable(string variable)
    {
        // Both maps get an empty set together, keeping their keys identical. Re-adding a known
        // name leaves its existing edges alone.
        if (!_dependencies.ContainsKey(variable))
        {
            _dependencies[variable] = [];
            _dependents[variable] = [];
        }
    }

    public void AddDependency(string variable, string dependency)
    {
        AddVariable(variable);
        AddVariable(dependency);

        _dependencies[variable].Add(dependency);
        _dependents[dependency].Add(variable);
    }

    public HashSet<string> GetDependencies(string variable)
    {
        // Returns the graph's own set, not a copy. An unknown name gets a fresh empty set.
        return _dependencies.TryGetValue(variable, out var deps) ? deps : [];
    }

    public HashSet<string> GetDependents(string variable)
    {
        return _dependents.TryGetValue(variable, out var deps) ? deps : [];
    }

    /// <summary>
    /// Starting a search from every unvisited key also covers variables that are not connected to
    /// the rest.
    /// </summary>
    public List<string> TopologicalSort()
    {
        var sorted = new List<string>();
        var visited = new HashSet<string>();
        var visiting = new HashSet<string>();

        foreach (var variable in _dependencies.Keys)
        {
            if (!visited.Contains(variable))
            {
                VisitNode(variable, visited, visiting, sorted);
            }
        }

        return sorted;
    }

    /// <summary>
    /// Works in post-order: a variable is appended only after all its dependencies. If c reads b
    /// and b reads a, visiting c appends a, then b, then c. Meeting a node that is still on the
    /// current path means a cycle, and the method throws.
    /// </summary>
    private void VisitNode(string variable, HashSet<string> visited, HashSet<string> visiting, List<string> sorted)
    {
        if (visiting.Contains(variable))
        {
            throw new InvalidOperationException(
                $"Cyclic dependency detected involving variable '{variable}'. " +
                "Check the rule expressions for circular references.");
        }

        if (visited.Contains(variable))
        {
            return;
        }

        visiting.Add(variable);

        var deps = _dependencies[variable];
        foreach (var dep in deps)
        {
            VisitNode(dep, visited, visiting, sorted);
        }

        visiting.Remove(variable);
        visited.Add(variable);
        sorted.Add(variable);
    }

    public List<string> DetectCycles()
    {
        var cycles = new HashSet<string>();
        var visited = new HashSet<string>();
        var visiting = new HashSet<string>();

        foreach (var variable in _dependencies.Keys)
        {
            if (!visited.Contains(variable))
            {
                DetectCyclesRecursive(variable, visited, visiting, cycles);
            }
        }

        return cycles.ToList();
    }

    /// <summary>
    /// Reaching a node that is still on the current path marks it and returns true. Each caller
    /// that gets true marks itself as well, so for x -&gt; a -&gt; b -&gt; a the set becomes a, b
    /// and x.
    /// </summary>
    private bool DetectCyclesRecursive(string variable, HashSet<string> visited, HashSet<string> visiting,
        HashSet<string> cycleNodes)
    {
        if (visiting.Contains(variable))
        {
            cycleNodes.Add(variable);
            return true;
        }

        if (visited.Contains(variable))
        {
            return false;
        }

        visiting.Add(variable);

        var deps = _dependencies[variable];
        var hasCycle = false;
        foreach (var dep in deps)
        {
            if (DetectCyclesRecursive(dep, visited, visiting, cycleNodes))
            {
                cycleNodes.Add(variable);
                hasCycle = true;
            }
        }

        visiting.Remove(variable);
        // A finished node is not searched again; a later path into it returns false.
        visited.Add(variable);
        return hasCycle;
    }

    public HashSet<string> GetTransitiveDependents(string variable)
    {
        var result = new HashSet<string>();
        var visited = new HashSet<string>();
        CollectTransitiveDependents(variable, result, visited);
        return result;
    }

    /// <summary>
    /// Follows dependent edges depth-first, and the visited set stops cycles from recursing
    /// forever. If b reads a and c reads b, the result for a is {b, c}. The start name itself is
    /// added only if a cycle leads back to it.
    /// </summary>
    private void CollectTransitiveDependents(string variable, HashSet<string> result, HashSet<string> visited)
    {
        if (visited.Contains(variable))
        {
            return;
        }

        visited.Add(variable);
        var dependents = GetDependents(variable);
        foreach (var dependent in dependents)
        {
            result.Add(dependent);
            CollectTransitiveDependents(dependent, result, visited);
        }
    }

    public void Clear()
    {
        _dependencies.Clear();
        _dependents.Clear();
    }
}

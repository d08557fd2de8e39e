/*
 * Keeps one scene view per guest, staff member and goat, built from the world's lists at ready
 * time and then kept in step with the world's add and remove events. Each frame it moves the
 * highlight when the selection changes and updates every view. Pick returns the agent whose body
 * point lies nearest along a ray.
 */
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

public sealed partial class AgentLayer : Node3D
{
    readonly World _w;
    public Agent Highlighted;
    /// <summary>
    /// Lets _Process toggle highlights only when Highlighted changes, not every frame.
    /// </summary>
    Agent _lastHighlight;
    readonly System.Collections.Generic.Dictionary<Agent, PersonView> _people = new();
    readonly System.Collections.Generic.Dictionary<Animal, GoatView> _goats = new();

    public AgentLayer(World w) { _w = w; Name = "Agents"; }

    public override void _Ready()
    {
        foreach (var g in _w.Guests) AddPerson(g);
        foreach (var s in _w.Staff) AddPerson(s);
        foreach (var a in _w.Animals) _goats[a] = new GoatView(a, this);
        _w.GuestAdded += g => AddPerson(g);
        _w.GuestRemoved += g => RemovePerson(g);
        _w.StaffAdded += s => AddPerson(s);
        _w.StaffRemoved += s => RemovePerson(s);
        _w.AnimalAdded += a => _goats[a] = new GoatView(a, this);
        _w.AnimalRemoved += a => { if (_goats.Remove(a, out var v)) v.Free(); };
    }

    /// <summary>
    /// The guard stops an agent that was already added from getting a second view.
    /// </summary>
    void AddPerson(Agent a) { if (!_people.ContainsKey(a)) _people[a] = new PersonView(a, this); }
    void RemovePerson(Agent a) { if (_people.Remove(a, out var v)) v.Free(); }

    public PersonView ViewOf(Agent a) => a != null && _people.TryGetValue(a, out var v) ? v : null;

    public override void _Process(double delta)
    {
        float dt = (float)delta;
        var cam = GetViewport().GetCamera3D()?.GlobalPosition ?? Vector3.Zero;
        if (_lastHighlight != Highlighted)
        {
            ViewOf(_lastHighlight)?.SetHighlight(false);
            ViewOf(Highlighted)?.SetHighlight(true);
            _lastHighlight = Highlighted;
        }
        foreach (var pv in _people.Values)
        {
            // Compares squared distances, which avoids a square root; "near" means within 170
            // units of the camera.
            bool near = cam.DistanceSquaredTo(pv.A.Pos) < 170f * 170f;
            pv.Update(dt, cam, near);
        }
        foreach (var gv in _goats.Values) gv.Update(dt);
    }

    public Agent Pick(Vector3 from, Vector3 dir, float maxDist = 0.9f)
    {
        Agent best = null; float bestT = float.MaxValue;
        foreach (var pv in _people.Values) { if (!pv.Mi.Visible) continue;
            Vector3 p = pv.A.Pos + new Vector3(0, 0.9f, 0); float t = (p - from).Dot(dir);
            // For example, a ray from (0,0.9,0) along +Z and a person at (0.5,0,4) give t=4 and a
            // miss distance of 0.5, which counts as a hit.
            if (t < 0) continue; Vector3 c = from + dir * t; if (c.DistanceTo(p) < maxDist && t < bestT) { bestT = t; best = pv.A; } }
        foreach (var gv in _goats.Values) {
            Vector3 p = gv.A.Pos + new Vector3(0, 0.6f, 0); float t = (p - from).Dot(dir);
            // Goats use a fixed 0.9 radius instead of maxDist. They share bestT with people, so
            // the figure nearest along the ray wins.
            if (t < 0) continue; Vector3 c = from + dir * t; if (c.DistanceTo(p) < 0.9f && t < bestT) { bestT = t; best = gv.A; } }
        return best;
    }
}

/*
 * Describes one road contact; UnderpassHints reads Cells[0] as its position and Met as connected.
 */
using System.Collections.Generic;
using Godot;

namespace CampingManager.Sim
{
    public readonly record struct RoadContact(List<int> Cells, bool Back, bool Met);
}

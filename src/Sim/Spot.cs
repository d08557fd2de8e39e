// A structure's use points are the same kind of place as a feature's spots.
global using UsePoint = CampingManager.Sim.Spot;
using Godot;

namespace CampingManager.Sim
{
    /// <summary>One place where a guest can stand and do something.</summary>
    public sealed class Spot
    {
        public Vector3 Pos;            // world position guests walk to and stand on
        public float Yaw;              // facing
        public Anim Anim;              // body language while there
        public bool InWater;           // swimming / wading spot
        public Sim.Guest? Occupant;    // one guest per spot

        /// <summary>For spots on the water: where on the bank you stand.</summary>
        public Vector3? Shore;
        public Vector3 Approach => Shore ?? Pos;
    }
}

/*
 * A roadside bay records its side, cells and centre, and holds at most one party; a parked vehicle
 * sits sideways from the centre.
 */
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim
{
    /// <summary>One parking bay beside a road.</summary>
    public sealed class ParkingBay
    {
        public int Side;
        public int NearCell;
        public int FarCell;
        public Vector3 Center;
        public Party Occupant;    // null = free
        public bool Free => Occupant == null;
        public float Yaw => MathUtil.YawOf(new Vector3(Side, 0f, 0f));
        /// <summary>
        /// The offset is Side × (2.4 − half the vehicle length), so a vehicle of length 2 is placed
        /// 1.4 × Side from the centre.
        /// </summary>
        public Vector3 ParkPos(Vehicle v) => Center + new Vector3(Side * (2.4f - v.Length * 0.5f), 0f, 0f);
    }
}

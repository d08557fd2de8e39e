using System.Collections.Generic;
using Godot;
using CampingManager.Content;

namespace CampingManager.Sim
{
    /// <summary>A placed activity — beach, lake, racetrack, festival grounds, forest trail, or crop circles.</summary>
    public sealed class Feature
    {
        public int Index;
        public FeatureKind Kind;
        public string Name;
        public string Desc;
        public int Cost;
        public bool Access;
        public TribeId Tribe;
        public Leisure Leisure;
        public int X0, Z0, X1, Z1;
        public Vector3 Entry;               // where guests stand to wait in line
        public Vector3 StagePos; public float StageYaw;
        public Vector3 Landmark; public float LandmarkYaw;
        public readonly List<Spot> Spots = new();
        public readonly List<Vector3> Loop = new();      // walking path for the forest trail
        public readonly List<Vector3> Circles = new();   // alien landing sites

        // runtime
        public int VisitorsToday, VisitorsTotal;
        public bool UfoActive;
        public float UfoTimer, GaryTimer;

        // ── schedule ────────────────────────────────────────────────────────
        public Vector3 Center => new(((X0 + X1 + 1) * 0.5f) * World.Cell, 0, ((Z0 + Z1 + 1) * 0.5f) * World.Cell);

        public string Hours => Kind switch
        {
            FeatureKind.Beach => "08:00-20:00",
            FeatureKind.Lake => "05:00-21:00",
            FeatureKind.Racetrack => Loc.T("10:00-plenty"),
            FeatureKind.Festival => Loc.T("17:00-02:00"),
            FeatureKind.Forest => "06:00-19:00",
            FeatureKind.CropCircles => Loc.T("Best after dark"),
            _ => "",
        };

        public bool IsOpen(float h) => Kind switch
        {
            FeatureKind.Beach => h >= 8f && h < 20f,
            FeatureKind.Lake => h >= 5f && h < 21f,
            FeatureKind.Racetrack => h >= 12.5f && h < 19f,
            FeatureKind.Festival => h >= 17f || h < 3f,
            FeatureKind.Forest => h >= 6f && h < 19f,
            FeatureKind.CropCircles => (h >= 10f && h < 17f) || h >= 20.5f || h < 4f,
            _ => false,
        };

        public bool RacesOn(float h) => Kind == FeatureKind.Racetrack && h >= 13f && h < 19f;
        public bool MusicOn(float h) => Kind == FeatureKind.Festival && (h >= 17f || h < 3f);

        /// <summary>How loud this place is right now.</summary>
        public float NoiseLevel(float h) => Kind switch
        {
            FeatureKind.Racetrack => RacesOn(h) ? 68 : 0,
            FeatureKind.Festival => MusicOn(h) ? (h >= 21 || h < 3 ? 78 : 60) : 0,
            FeatureKind.Beach => 6,
            _ => 0,
        };

        public static string Title(FeatureKind k) => k switch
        {
            FeatureKind.Beach => Loc.T("Beach"),
            FeatureKind.Lake => Loc.T("Fishing Lake"),
            FeatureKind.Racetrack => Loc.T("Racetrack"),
            FeatureKind.Festival => Loc.T("Festival Grounds"),
            FeatureKind.Forest => Loc.T("Forest Trail"),
            FeatureKind.CropCircles => Loc.T("Crop Circles"),
            _ => k.ToString(),
        };
    }
}

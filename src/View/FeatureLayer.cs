namespace CampingManager.View;
public sealed partial class FeatureLayer : Godot.Node3D {}

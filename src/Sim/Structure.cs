namespace CampingManager.Sim;
public sealed class Structure {} public sealed class UsePoint {} public sealed class LodgingUnit {}

namespace CampingManager.Sim;
public static class SaveGame {} public sealed class SaveInfo {}

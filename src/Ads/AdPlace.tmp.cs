namespace CampingManager.Ads;
public enum AdPlace { Bus, Cinema, Report, Roadside, Shelter, Track } public static class AdClient {}

namespace CampingManager;
public enum VolumeKind { Master, Interface, Ambience } public enum DisplayMode { Windowed, Borderless, Fullscreen } public enum AdChoice { NotAsked, Unasked, Real, MadeUp }

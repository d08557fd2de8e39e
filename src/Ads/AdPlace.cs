/*
 * The places in the game where an advert can show. Each has its own ad spot on the ad server and
 * its own picture size, given by AdClient.SizeOf.
 */
namespace CampingManager.Ads;

/// <summary>Where an advert is shown: on a bus, a cinema screen, the season report card, a
/// roadside billboard, the bus shelter's poster or the racetrack's boards.</summary>
public enum AdPlace { Bus, Cinema, Report, Roadside, Shelter, Track }

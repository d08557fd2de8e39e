/*
 * Holds one thought's mood, complaint flag and lines in public fields, all still writable after
 * construction.
 */
namespace CampingManager.Content;

public sealed class ThoughtInfo
{
    public float Mood;
    public string[] Lines;
    public bool Complaint;

    /// <summary>
    /// Lines stores the passed array itself, or a new one built from listed strings.
    /// </summary>
    public ThoughtInfo(float mood, bool complaint, params string[] lines)
    {
        Mood = mood;
        Complaint = complaint;
        Lines = lines;
    }
}

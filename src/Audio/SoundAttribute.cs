using System;

namespace CampingManager.Audio;

/// <summary>
/// Declares a sound and fixes its shape: whether it loops and how many variants it has.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class SoundAttribute : Attribute
{
	/// <summary>The sound repeats seamlessly.</summary>
	public bool Loop;
	/// <summary>Number of alternative takes.</summary>
	public int Variants = 1;
}

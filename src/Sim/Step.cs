using Godot;

namespace CampingManager.Sim
{
	/// <summary>One instruction in a behaviour: an Act plays an animation for a while, a Walk goes somewhere (with an optional speed multiple), a Hide stays out of sight for a while.</summary>
	public sealed class Step
	{
		public StepKind Kind;
		public Vector3 Target;
		public Vector3? Tail;
		public float Duration;
		public Anim Anim;
		public bool Ok = true;
		public float? Yaw;
		public float SpeedMul = 1f;
		// Internal state:
		public float T;
		public float Walked;
		public Anim? WalkAnim;   // The animation on a walk step.

		public static Step Walk(Vector3 target, Vector3? tail = null, float speedMul = 1f) =>
			new Step { Kind = StepKind.Walk, Target = target, Tail = tail, SpeedMul = speedMul };

		public static Step Act(float duration, Anim anim, float? yaw = null) =>
			new Step { Kind = StepKind.Act, Duration = duration, Anim = anim, Yaw = yaw };
		/// <summary>Out of sight for a while, standing still.</summary>
		public static Step Hide(float duration) =>
			new Step { Kind = StepKind.Hide, Duration = duration, Anim = Anim.Hidden };
	}
}

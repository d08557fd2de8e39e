namespace CampingManager.Sim;
public sealed class StaffMember {}

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// One relation step. SubjectEntity is the zero value, so an unset step keeps the subject.
    /// </summary>
    public enum EntityRelationType
    {
        SubjectEntity = 0,
        NonRelative,
        AttackWeaponOwner,
        Invalid,
    }
}

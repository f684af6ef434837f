namespace SELVANO.SELVANOSuite.VisioImporter
{
    /// <summary>
    /// Type of a mapping rule. None is left by a type that is not recognised.
    /// </summary>
    public enum RuleType
    {
        None,
        Diagram,
        Connector,
        Role,
        Other
    }
}

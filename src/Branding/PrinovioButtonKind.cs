namespace connect_kiosk.Branding
{
    /// <summary>Primary is the brand gradient; Subtle and Ghost are the quieter frosted variants.</summary>
    internal enum PrinovioButtonKind
    {
        Primary,
        Subtle,
        Ghost
    }
}

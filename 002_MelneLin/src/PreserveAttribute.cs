namespace MelneLin
{
    /// <summary>
    /// Preserve the application when the IL Linker trims the code.
    /// The IL Linker is only run when building for a device.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Set true to ask that every member of the target is kept, not only the target itself.
        /// </summary>
        public bool AllMembers { get; set; }
    }
}

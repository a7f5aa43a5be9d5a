namespace KPodman.Core.Services
{
    /// <summary>Windows registry value (Name + Data) as a pure value object.</summary>
    public sealed record RegistryValue(string Name, string Data);
}

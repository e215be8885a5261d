namespace JALRATO.Helper.Interfaces
{
    /// <summary>A module (part) of the program that registers its services in <see cref="JALRATO.ServicesContainer"/>.</summary>
    public interface IModuleServices
    {
        void AddModuleServices();
    }
}

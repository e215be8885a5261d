namespace JALRATO.Services.Database
{
    /// <summary>The local (offline) database file on the device.</summary>
    public interface ILocalDB
    {
        string CopySampleDBToDeviceIfNotExists(string pLocalSQLiteFileName);
    }
}

using System.Threading.Tasks;
using JALRATO.Services;
using JALRATO.Services.Database;
using JALRATO.Services.Device;
using JALRATO.Services.Storage;
using JALRATO.Services.UI;

namespace JALRATO
{
    /// <summary>
    /// Registers the app's services in <see cref="ServicesContainer"/> at start (its own implementations of the framework's
    /// service interfaces, and the modules of the other parts), and the services that depend on the signed-in database.
    /// </summary>
    public static class SystemServicesRegister
    {
        public static void RegisterAll()
        {
            var alerts = new AlertService_Imp();
            ServicesContainer.Register<IAlertService>(alerts);
            ServicesContainer.Register<IConfirmService>(alerts);
            ServicesContainer.Register<IRunURLService>(new RunUrlService_Imp());
            ServicesContainer.Register<IWaitingPanel>(new WaitingPanel());
            ServicesContainer.Register<IValueSelectionService>(new MultiDateSelectionService_Imp());
            ServicesContainer.Register<IMemoEditService>(new MemoEditService_Imp());
            ServicesContainer.Register<IFormulaService>(new FormulaServiceImp());
            ServicesContainer.Register<IUserInputService>(new TextInputService());
            ServicesContainer.Register<IMediaService>(new MediaService_Imp());
            ServicesContainer.Register<IFileStorageService>(new PhotoStorageImp());
            ServicesContainer.Register<IFileActions>(new FileActions_Imp());
            ServicesContainer.Register<ILocalDB>(new LocalDBService_Imp());
            ServicesContainer.Register<IObjectEditService>(new ObjectEditServiceImp());
            ServicesContainer.Register<ISurveyService>(new SurveyService_Imp());
            UserRepositoryService.Register(new UserRepositoryImp());
            DeviceRepositoryService.Register(new DeviceRepositoryImp());
            Cache.ModuleRegister.CheckIn();
            BO.CRM.ModuleCheckin.CheckIn();
            BO.RE.ModuleCheckin.CheckIn();
        }

        /// <summary>After connecting to a database: what was cached from another connection is dropped, and the modules check in again.</summary>
        public static Task RegisterDBDependentServicesAsync()
        {
            Cache.ModuleRegister.RemoveMemoryCache();
            BO.CRM.ModuleCheckin.CheckIn();
            BO.RE.ModuleCheckin.CheckIn();
            return Task.CompletedTask;
        }

        /// <summary>After signing out: nothing read from the database stays cached.</summary>
        public static void UnRegisterDBDependentServices()
        {
            Cache.ModuleRegister.RemoveMemoryCache();
        }
    }
}

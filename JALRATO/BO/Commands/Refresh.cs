using System;
using System.Reflection;
using System.Threading.Tasks;
using JALRATO.Interfaces;

namespace JALRATO.BO.Commands
{
    /// <summary>Refreshes a class's list: its cached list (<c>{class}InfoList.InvalidateCache</c>) is dropped, so the next read is fresh.</summary>
    public class Refresh : IRunable
    {
        public void Run(CmdArg pArg)
        {
            var className = pArg.GetValueByKey("id", pArg.GetDefaultParameter());
            var listType = BOFactory.GetClassType(className.EndsWith("InfoList") ? className : className + "InfoList");
            listType?.GetMethod("InvalidateCache", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null, null);
        }

        Task IRunable.RunAsync(CmdArg args)
        {
            Run(args);
            return Task.CompletedTask;
        }
    }
}

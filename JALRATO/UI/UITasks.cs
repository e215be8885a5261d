using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace JALRATO.UI
{
    /// <summary>Where a page shows a script's button.</summary>
    public enum ScriptButtonLocation { Default, GridArea, Corner, Top, Toolbar, BottomAndPopup }

    /// <summary>The kinds of a method a script calls (each names the same thing: a method of the object, run by name).</summary>
    public enum CRUDAction { Custom }
    public enum ScriptType { ClientAsync }
    public enum MethodType { Asynchronous }
    public enum ScriptCategory { Chores }
    /// <summary>The mode of the page a script's method runs in.</summary>
    public enum frmCmdMode { EDIT }

    /// <summary>How a script's task runs, as a method's attribute names it.</summary>
    public class UITaskAttribute : Attribute
    {
        public enum UITaskType { LocalSync }
    }

    /// <summary>What a task of a script does; the app's script runner switches on it.</summary>
    public enum TaskType { Undefined, SrvMethod, DBMethod, RunURL, Amend, Close, ActiveControl, NewRecord, EditRecord }

    /// <summary>One step of a script: a method of the object the script belongs to, named by <see cref="URLCommand"/>.</summary>
    public class UITask
    {
        /// <summary>The object whose method runs (the page sets its bound object before running).</summary>
        public object _contextObject;

        public int TaskNo { get; internal set; }
        public string URLCommand { get; internal set; }
        internal TaskType Type { get; set; }

        public TaskType TskType() => Type;

        /// <summary>Runs the method named by the argument's "$id" (a method without parameters or taking the <see cref="CmdArg"/>).</summary>
        public async Task RunMethodAsync(CmdArg pArg)
        {
            var name = pArg.GetValueBySystemKey("$id", URLCommand);
            var method = _contextObject?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == name && (m.GetParameters().Length == 0 || (m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(CmdArg))))
                ?? throw new MissingMethodException(_contextObject?.GetType().ToString(), name);
            var result = method.Invoke(_contextObject, method.GetParameters().Length == 0 ? null : new object[] { pArg });
            if (result is Task task) await task;
        }
    }

    /// <summary>A script a business object offers (its <c>GetScriptDictionary</c>): tasks run one after another.</summary>
    public class UITasks
    {
        private readonly List<UITask> _tasks = new List<UITask>();
        private readonly object _context;

        public UITasks(object pContext)
        {
            _context = pContext;
        }

        public string CaptionKey { get; set; }
        /// <summary>The icon of the script's button ("Scheduling/Calendar" ...).</summary>
        public string IconName { get; set; }
        public ScriptButtonLocation ButtonLocation { get; set; }
        public bool RefreshUIWhenActive { get; set; }
        public bool RefreshUIWhenFinish { get; set; }

        /// <summary>Adds a task calling the object's method <paramref name="pMethodName"/>.</summary>
        public void AddCallMethod(Enum pKind, string pMethodName)
        {
            _tasks.Add(new UITask { TaskNo = _tasks.Count + 1, URLCommand = pMethodName, Type = TaskType.SrvMethod, _contextObject = _context });
        }

        /// <summary>Adds a task calling the object's method <paramref name="pMethodName"/> (the kind given as its number).</summary>
        public void AddCallMethod(int pKind, string pMethodName)
        {
            _tasks.Add(new UITask { TaskNo = _tasks.Count + 1, URLCommand = pMethodName, Type = TaskType.SrvMethod, _contextObject = _context });
        }

        public UITask GetEntryTask() => _tasks.FirstOrDefault();

        public UITask GetNextTaskOf(int pTaskNo) => _tasks.FirstOrDefault(t => t.TaskNo == pTaskNo + 1);
    }
}

using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Csla;
using Csla.Rules.CommonRules;
using JALRATO.Interfaces;

namespace JALRATO.CORE
{
    /// <summary>
    /// The base of the editable business objects: an object belongs to an entity, whose code ends its table names
    /// (<see cref="GetDTB"/>), and documents can be linked to it (<see cref="IDocLink"/>).
    /// </summary>
    [Serializable]
    public abstract class EBO<T> : BusinessBase<T>, IDocLink, IEditable where T : EBO<T>
    {
        private string _entityCode;

        [NotUndoable]
        private ActivityIndicatorModel _ai = ActivityIndicatorModel.NewAI();

        /// <summary>True while the object is being rebuilt from its serialized form (a clone): changes then are not the user's.</summary>
        [NonSerialized]
        [NotUndoable]
        protected bool _isDeserializing;

        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializingEBO(System.Runtime.Serialization.StreamingContext pContext) => _isDeserializing = true;

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedEBO(System.Runtime.Serialization.StreamingContext pContext) => _isDeserializing = false;

        /// <summary>What a page showing this object shows while the object works.</summary>
        public ActivityIndicatorModel AI => _ai ??= ActivityIndicatorModel.NewAI();

        /// <summary>The command of the product's API that serves this kind of object (none: the database is used).</summary>
        public const string APICommand = "";

        /// <summary>The entity whose tables hold the data of <typeparamref name="T"/>.</summary>
        public static string GetDTB() => Ctx.EntityInfo.GetMasterEntityCode(typeof(T));

        /// <summary>The entity this object belongs to.</summary>
        public string EntityCode => string.IsNullOrEmpty(_entityCode) ? GetDTB() : _entityCode;

        protected void SetEntity(string pEntityCode)
        {
            _entityCode = pEntityCode;
        }

        /// <summary>Sets what every new object starts with: the current entity.</summary>
        protected virtual void SetDefaultValues()
        {
            _entityCode = GetDTB();
        }

        /// <summary>The rules its class schema declares ([Rule] attributes: required fields, patterns).</summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            foreach (var field in ClassSchema<T>._fieldList.Values)
            {
                var property = FieldManager.GetRegisteredProperty(field.PropertyName);
                if (property == null) continue;
                if (field.Required) BusinessRules.AddRule(new Required(property));
                if (!string.IsNullOrEmpty(field.RegexPattern)) BusinessRules.AddRule(new RegExMatch(property, field.RegexPattern));
            }
        }

        /// <summary>The property whose value identifies this object in a document link (none: its text).</summary>
        protected virtual string DocLinkField() => null;

        string IDocLink.GetDocType() => typeof(T).ToString();

        /// <summary>
        /// Saving through <see cref="IEditable"/> runs the class's own public SaveBOAsync (its checks, the save, its list cache);
        /// a class without one is saved as it is.
        /// </summary>
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            var own = GetType().GetMethod("SaveBOAsync", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (own != null && own.ReturnType == typeof(Task<IEditable>))
            {
                try { return await (Task<IEditable>)own.Invoke(this, null); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            }
            ApplyEdit();
            return await SaveAsync();
        }

        string IDocLink.GetDocLinkRef()
        {
            var field = DocLinkField();
            var key = string.IsNullOrEmpty(field) ? ToString() : GetType().GetProperty(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(this)?.ToString();
            return $"{((IDocLink)this).GetDocType()}#{key}";
        }

        /// <summary>A property's value as text (a smart type gives its Text).</summary>
        protected string GetPropertyConvert<F>(PropertyInfo<F> pProperty) => GetPropertyConvert<F, string>(pProperty);

        /// <summary>A property's value as the database keeps it (a smart type gives its DBValue).</summary>
        protected object ReadPropertyConvert<F>(PropertyInfo<F> pProperty)
        {
            object value = ReadProperty(pProperty);
            var dbValue = value?.GetType().GetProperty("DBValue");
            return dbValue != null ? dbValue.GetValue(value) : value;
        }
    }

    /// <summary>The base of the criteria objects: <see cref="DB"/> is the entity to read, by default the current one.</summary>
    [Serializable]
    public abstract class CRB<T> : CriteriaBase<T> where T : CRB<T>
    {
        public static readonly PropertyInfo<string> DBProperty = RegisterProperty<string>(c => c.DB);

        public string DB
        {
            get
            {
                var db = ReadProperty(DBProperty);
                return string.IsNullOrEmpty(db) ? Ctx.EntityInfo.CurrentBECode : db;
            }
            set => LoadProperty(DBProperty, value);
        }
    }
}

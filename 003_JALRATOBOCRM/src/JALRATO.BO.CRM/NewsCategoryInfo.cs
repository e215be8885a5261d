/*
 * Read-only snapshot of a news category, filled from a lookup row with the same field mapping as
 * the editable NewsCategory. It offers the fields through IInfo for generic lookup consumers and
 * through IDocLink as a type-and-code reference. Instances come from the static factories, which
 * fill an object made by an empty CSLA create.
 */
using System;
using Csla;
using System.Linq;


using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
	[Serializable]
	public class NewsCategoryInfo : ReadOnlyBase<NewsCategoryInfo>,
		JALRATO.Interfaces.IInfo, JALRATO.Interfaces.IDocLink
	{
		#region Business Properties

		public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
		public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
		public static readonly PropertyInfo<string> OtherNameProperty = RegisterProperty<string>(c => c.OtherName);
		public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
		/// <summary>
		/// Suspend defaults to empty; the other fields default to null.
		/// </summary>
		public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend, string.Empty);

		public string Code
		{
			get { return ReadProperty(CodeProperty); }
			// Code is the identity and is set only inside this class.
			private set { LoadProperty(CodeProperty, value); }
		}

		public string Name
		{
			get { return ReadProperty(NameProperty); }
			// Setters use LoadProperty, which writes without rules or change tracking.
			set { LoadProperty(NameProperty, value); }
		}

		public string OtherName
		{
			get { return ReadProperty(OtherNameProperty); }
			set { LoadProperty(OtherNameProperty, value); }
		}

		public string Dag
		{
			get { return ReadProperty(DagProperty); }
			set { LoadProperty(DagProperty, value); }
		}

		public string Suspend
		{
			get { return ReadProperty(SuspendProperty); }
			set { LoadProperty(SuspendProperty, value); }
		}
		#endregion

		/// <summary>
		/// IInfo maps Description to Name, Lookup to Dag and Status to Suspend.
		/// </summary>
		string Interfaces.IInfo.Description => Name;

		string Interfaces.IInfo.Lookup => Dag;

		string Interfaces.IInfo.Status => Suspend;

		protected override object GetIdValue() { return Code; }

		/// <summary>
		/// Clears the shared list cache, not only this item.
		/// </summary>
		public void InvalidateCache() {
            NewsCategoryInfoList.InvalidateCache();
        }

		#region Class Methods

		internal static NewsCategoryInfo GetNewsCategoryInfo(LOOKUPInfo info)
		{
			var result = Csla.DataPortal.Create<NewsCategoryInfo>();
			result.Code = info.Code;
			result.Name = info.Descriptn;
			result.OtherName = info.Descriptn1;
			result.Dag = info.LookupAlt;
			result.Suspend = info.Status;
			return result;
		}

		/// <summary>
		/// Builds a placeholder with only Code and Name set; with no arguments it has an empty code
		/// and the name "Description".
		/// </summary>
		internal static NewsCategoryInfo EmptyNewsCategoryInfo(string pNewsCategory = "", string pDescription = "Description")
		{
			var result = Csla.DataPortal.Create<NewsCategoryInfo>();
			result.Code = pNewsCategory;
			result.Name = pDescription;
			return result;
		}

		#endregion //Class Methods

		#region Data Access

		/// <summary>
		/// Empty create; the factories fill the fields afterwards.
		/// </summary>
		[RunLocal]
		[Create]
		private void Create() { }

		string Interfaces.IDocLink.GetDocLinkRef()
		{
			// Joins the doc type and code with '#'; for code POL it gives the doc type followed by
			// #POL.
			return $"{((Interfaces.IDocLink)this).GetDocType()}#{Code}";
		}

		string Interfaces.IDocLink.GetDocType()
		{
			return GetType().ToClassSchemaName().Leaf();
		}
		#endregion //Data Access
	}
}

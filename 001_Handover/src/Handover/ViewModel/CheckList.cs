/*
 * Holds the CmdArg it is constructed with in a private field and has no other behavior.
 */
using Pcl.Data;
using JALRATO;
using JALRATO.CmdBridge;

using JALRATO.BO.RE;
using Xamarin.Forms;
using JALRATO.CORE;
using JALRATO.Services.UI;
using System.Net.Http;
using JALRATO.Cloud.Members;
using JALRATO.Cloud.Table;
using JALRATO.Set.FileSys;
using JALRATO.Helper.Transform;
using JALRATO.BO.CRM;
using JALRATO.OCB;

namespace Handover.ViewModel
{
	public class CheckList
	{
		CmdArg _arg;
		public CheckList(CmdArg arg)
		{
			_arg = arg;
		}
	}
}

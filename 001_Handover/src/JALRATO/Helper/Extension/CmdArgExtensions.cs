/*
 * Fills in data a business object needs before a command runs, for command arguments whose first
 * shortcut segment resolves to a class that implements IRequireDataType.
 * AskDataTypeIfNotExistsAsync prompts for the data type when the arg has none and writes the
 * answer to both the arg and the object. UseSubformIfNeededAsync copies the object's subform into
 * the arg and caches the object on arg._bo.
 */
using System.Linq;
using System.Threading.Tasks;
using JALRATO.CORE;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;

namespace JALRATO.Helper.Extension
{
    public static class CmdArgExtensions
    {
        public static async Task AskDataTypeIfNotExistsAsync(this CmdArg arg)
        {
	        if(arg == null) return;

            var boType = arg.GetShortCutSegment(0).GetClassType(true);
            if (boType != null && boType.GetInterfaces().Contains(typeof(IRequireDataType)))
            {
                //We need to transform the dictionary to a BO and recall the method
                var boDataT = arg._bo as IRequireDataType ?? BOFactory.CreateSample(boType) as IRequireDataType;
                if (boDataT != null)
                {
                    var theTypeFieldName = boDataT.DataTypeFieldName();
                    if (!string.IsNullOrEmpty(theTypeFieldName)
                        && string.IsNullOrEmpty(arg.GetValueByKey(theTypeFieldName)))
                    {

                        var theType = await boDataT.AskForDataTypeAsync(arg.GetSubform());
                        if (!string.IsNullOrEmpty(theType))
                        {
                            arg.Merge(theTypeFieldName, theType);
                            DataMapper.SetPropertyValue(boDataT, theTypeFieldName, theType);

                            //Bussiness object might have set any useful subform
                            var lastSubForm = boDataT.GetSubform();
                            // The subform values "!" and "-" are treated like empty and are not
                            // copied to the arg.
                            if (!string.IsNullOrEmpty(lastSubForm) && lastSubForm != "!" && lastSubForm != "-")
                                arg.SetSubform(lastSubForm );
                        }
                        else
                        {
                            // An empty answer ends the operation through BusinessRuleStop instead
                            // of continuing without a type.
                            ExceptionThower.BusinessRuleStop("You did not select any data type for the transaction");
                        }
                    }
                }
            }

        }

        public static async Task UseSubformIfNeededAsync(this CmdArg arg)
        {
	        if(arg == null) return;

            var boType = arg.GetShortCutSegment(0).GetClassType(true);
                
            if (boType != null && boType.GetInterfaces().Contains(typeof(IRequireDataType)))
            {
                //We need to transform the dictionary to a BO and recall the method
                IRequireDataType boDataT = arg._bo as IRequireDataType ??
                     await BOFactory.CreateBOIfNotExistsAsync(boType.ToString(), arg.GetDictionary()) as IRequireDataType;

                if (boDataT != null)
                {
                    var lastSubform = boDataT.GetSubform();
                    // The object's subform only fills an arg that has no subform; an existing arg
                    // subform is kept.
                    if (string.IsNullOrEmpty(arg.GetSubform()) && !string.IsNullOrEmpty(lastSubform) && lastSubform != "!" && lastSubform != "-")
                        arg.SetSubform(lastSubform);
                    // Stores the object built from the arg's dictionary, so later calls reuse it
                    // instead of creating it again.
                    if (arg._bo == null)
                        arg._bo = boDataT;
                }
            }
        }

    }
}

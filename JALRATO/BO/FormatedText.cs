using System;
using System.Collections.Generic;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// A text template by code ("APTM_NOTICE" ...): a subject and a text whose "{Field}" tags are filled from an object.
    /// Templates are pbs_RFMSC rows of kind (PBS_TB) "FTX": KEY_FIELDS the code, LOOKUP the subject, PSM_DATA the text.
    /// </summary>
    [Serializable]
    public class FormatedTextInfo
    {
        public string Code { get; private set; } = string.Empty;
        public string Subject { get; private set; } = string.Empty;
        public string Text { get; private set; } = string.Empty;

        internal FormatedTextInfo(string pCode, string pSubject, string pText)
        {
            Code = pCode ?? string.Empty;
            Subject = pSubject ?? string.Empty;
            Text = pText ?? string.Empty;
        }

        /// <summary>
        /// The text with its tags filled from <paramref name="pData"/> (a dictionary, or any object by its properties); with
        /// <paramref name="pBlankUnknown"/> a tag the data lacks becomes empty, else it stays; with <paramref name="pTranslate"/>
        /// the template is translated first.
        /// </summary>
        public string GetFormatedTextFromObj(object pData, bool pBlankUnknown = false, bool pTranslate = false)
        {
            var values = pData as IDictionary<string, string> ?? Helper.Transform.Convert.Obj2Dictionary(pData);
            var template = pTranslate ? Voca.Translate(Text) : Text;
            return template.DecorateWithDictionary(values, false, null, pBlankUnknown);
        }
    }

    /// <summary>The text templates of the current entity.</summary>
    public static class FormatedTextInfoList
    {
        public const string RFMSCKind = "FTX";

        /// <summary>The template of a code; when there is none, null, or with <paramref name="pEmptyInfo"/> an empty template.</summary>
        public static FormatedTextInfo GetFormatedTextInfo(string pCode, bool pEmptyInfo = false)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSCFetchCommand(Ctx.EntityInfo.CurrentBECode, RFMSCKind, pCode))
            using (var dr = cm.ExecuteReader())
            {
                if (dr.Read())
                    return new FormatedTextInfo(pCode, dr["LOOKUP"].DNz(""), dr["PSM_DATA"].DNz(""));
            }
            return pEmptyInfo ? new FormatedTextInfo(pCode, string.Empty, string.Empty) : null;
        }
    }
}

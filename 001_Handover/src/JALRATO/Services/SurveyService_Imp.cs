/*
 * Both survey calls finish at once and return the caller's own preset dictionary, ignoring the
 * survey id and XML text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Services
{
    /// <summary>
    /// 通用問卷服務
    /// </summary>
    internal class SurveyService_Imp : ISurveyService
    {
        /// <summary>
        /// Implemented explicitly, so these methods can be reached only through an ISurveyService
        /// reference.
        /// </summary>
        Task<Dictionary<string, string>> ISurveyService.SurveyAsync(string pSurveyId, Dictionary<string, string> preset)
        {
            return Task.FromResult(preset);
        }

        Task<Dictionary<string, string>> ISurveyService.SurveyByXMLAsync(string pSurveyXMLString, Dictionary<string, string> preset)
        {
            return Task.FromResult(preset);
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Services
{
    /// <summary>Asks the user the questions of a survey (by id, or XML: questions with LINE_NO); answers come back by "Q" + LINE_NO.</summary>
    public interface ISurveyService
    {
        Task<Dictionary<string, string>> SurveyAsync(string pSurveyId, Dictionary<string, string> preset);
        Task<Dictionary<string, string>> SurveyByXMLAsync(string pSurveyXml, Dictionary<string, string> pDefaultAnswers);
    }
}

namespace JALRATO.Services.UI
{
    /// <summary>Facade over the registered <see cref="ISurveyService"/>: with nobody to ask, the default answers stand.</summary>
    public static class SurveyService
    {
        public static Task<Dictionary<string, string>> SurveyByXMLAsync(string pSurveyXml, Dictionary<string, string> pDefaultAnswers)
        {
            var service = ServicesContainer.Get<ISurveyService>();
            return service != null ? service.SurveyByXMLAsync(pSurveyXml, pDefaultAnswers) : Task.FromResult(pDefaultAnswers);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JALRATO.API
{
    /// <summary>A list read through the product's API: one dictionary per object.</summary>
    public class APIListReader
    {
        public List<Dictionary<string, object>> Data { get; set; }
    }

    /// <summary>One object read or saved through the product's API, with the server's message.</summary>
    public class APIBOReader
    {
        public Dictionary<string, object> Data { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The business objects' path to the product's API server, taken when <see cref="Ctx.AppConfig.UseAPIDataPortal(string)"/> says so.
    /// No API server exists for this program: the database is used, and a call here says so.
    /// </summary>
    public static class RESTDataPortal
    {
        private static Exception NoServer(string pCommand) => new NotSupportedException($"The API command {pCommand} needs the product's API server, which this program does not have: the database is used instead.");

        public static T Fetch<T>(string pCommand, Dictionary<string, string> pFilters = null, string pArg = null, CancellationToken pToken = default) => throw NoServer(pCommand);

        public static Task<T> FetchAsync<T>(string pCommand, Dictionary<string, string> pFilters = null, string pArg = null, CancellationToken pToken = default) => Task.FromException<T>(NoServer(pCommand));

        public static Task<APIBOReader> SaveAsync(string pCommand, object pBO) => Task.FromException<APIBOReader>(NoServer(pCommand));
    }
}

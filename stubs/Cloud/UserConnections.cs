// Stand-in for the product's cloud list of a subscriber's data connections (JALRATO.Cloud.Database.UserConnections):
// the connections the cloud's data file (CloudStore) gives the signed-in subscriber.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.Interfaces;

namespace JALRATO.Cloud.Database
{
    public static class UserConnections
    {
        /// <summary>A data connection as the choice at sign-in shows it: its code and description.</summary>
        [Serializable]
        public class Connection : IInfo
        {
            public string Code { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;

            string IInfo.Lookup => string.Empty;
            string IInfo.Status => string.Empty;

            public override string ToString() => Code;
        }

        /// <summary>The connections given to the signed-in subscriber, in the order the cloud keeps them. Stops when nobody is signed in.</summary>
        public static Task<List<Connection>> GetConnectionsAsync()
        {
            var subscriberId = CloudStore.SignedInSubscriberId();
            return Task.FromResult(CloudStore.Read(d =>
            {
                var subscriber = d.FindSubscriber(subscriberId);
                if (subscriber == null) return new List<Connection>();
                return subscriber.Connections
                    .Select(code => d.FindConnection(code))
                    .Where(c => c != null)
                    .Select(c => new Connection { Code = c.Code, Description = c.Description })
                    .ToList();
            }));
        }
    }
}

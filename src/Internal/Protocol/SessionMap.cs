/*
 * Keeps one session per ecrId, created through the injected factory on first lookup and reused
 * after that. Reset is forwarded to every stored session. The ongoing-request query lists the ids
 * whose session has a service or device dialogue in progress.
 */
using System.Collections.Generic;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class SessionMap<T> where T : ISession
    {
        private readonly ISessionFactory<T> factory;
        private readonly Dictionary<string, T> sessionMap = new Dictionary<string, T>();

        public SessionMap(ISessionFactory<T> factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// An unknown ecrId creates and stores a new session, so use HasEcrId to test for an id
        /// without adding one.
        /// </summary>
        public T GetSession(string ecrId)
        {
            return CreateSessionIfNotExists(ecrId);
        }

        public void Reset()
        {
            foreach (T session in sessionMap.Values)
            {
                session.Reset();
            }
        }

        /// <summary>
        /// Reset leaves entries in the map, so ids are chosen only by dialogue state. An empty map
        /// gives an empty list.
        /// </summary>
        public List<string> GetOngoingSaleRequests()
        {
            List<string> transactionDialogInProgressList = new List<string>();
            foreach (var entry in sessionMap)
            {
                if (IsDialogueInProgress(entry))
                {
                    transactionDialogInProgressList.Add(entry.Key);
                }
            }
            return transactionDialogInProgressList;
        }

        public bool HasEcrId(string ecrId)
        {
            return sessionMap.ContainsKey(ecrId);
        }

        private bool IsDialogueInProgress(KeyValuePair<string, T> entry)
        {
            T session = entry.Value;
            return session.IsServiceDialogueInProgress() || session.IsDeviceDialogueInProgress();
        }

        /// <summary>
        /// A null ecrId makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private T CreateSessionIfNotExists(string ecrId)
        {
            if (sessionMap.ContainsKey(ecrId))
            {
                return sessionMap[ecrId];
            }

            T session = factory.CreateSession();
            sessionMap.Add(ecrId, session);
            return session;
        }
    }
}

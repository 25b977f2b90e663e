/*
 * Keeps one EpasSession per ECR id, creating it on the first GetSession call and keeping it for
 * the map's lifetime. Reset clears each session's state in place, so HasEcrId still reports ids
 * seen before a reset.
 */
using System.Collections.Generic;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class EpasSessionMap
    {
        public EpasSession GetSession(string ecrId)
        {
            return CreateSessionIfNotExists(ecrId);
        }

        public void Reset()
        {
            foreach (EpasSession session in sessionMap.Values)
            {
                session.Reset();
            }
        }

        /// <summary>
        /// Returns an empty list when no session has a sale dialogue in progress, never null.
        /// </summary>
        public List<string> GetOngoingSaleRequests()
        {
            List<string> ongoingSaleRequests = new List<string>();

            foreach (KeyValuePair<string, EpasSession> entry in sessionMap)
            {
                if (IsSaleDialogueInProgress(entry))
                {
                    ongoingSaleRequests.Add(entry.Key);
                }
            }

            return ongoingSaleRequests;
        }

        public bool HasEcrId(string ecrId)
        {
            return sessionMap.ContainsKey(ecrId);
        }

        private bool IsSaleDialogueInProgress(KeyValuePair<string, EpasSession> entry)
        {
            EpasSession session = entry.Value;

            // A session counts as busy if either its service dialogue or its device dialogue is in
            // progress.
            return session.IsSaleServiceDialogueInProgress() || session.IsSaleDeviceDialogueInProgress();
        }

        /// <summary>
        /// Repeated calls with the same id return the same instance, because the first call stores
        /// the new session.
        /// </summary>
        private EpasSession CreateSessionIfNotExists(string ecrId)
        {
            if (sessionMap.ContainsKey(ecrId))
            {
                return sessionMap[ecrId];
            }

            EpasSession session = new EpasSession();
            sessionMap.Add(ecrId, session);

            return session;
        }

        private readonly Dictionary<string, EpasSession> sessionMap = new Dictionary<string, EpasSession>();
    }
}

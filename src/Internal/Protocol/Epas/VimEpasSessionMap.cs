/*
 * Maps each ECR id to its session, creating sessions on first request and never removing them.
 */
using System.Collections.Generic;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class VimEpasSessionMap
    {
        private readonly Dictionary<string, VimEpasSession> sessionMap = new Dictionary<string, VimEpasSession>();

        /// <summary>
        /// Never returns null: an unknown id gets a new session, which also makes HasEcrId true for
        /// it afterwards. A null id throws from the dictionary.
        /// </summary>
        public VimEpasSession GetSession(string ecrId)
        {
            return CreateSessionIfNotExists(ecrId);
        }

        /// <summary>
        /// Resets each session in place; the ids stay mapped.
        /// </summary>
        public void Reset()
        {
            foreach (VimEpasSession epasSession in sessionMap.Values)
            {
                epasSession.Reset();
            }
        }

        /// <summary>
        /// Lists the ids whose session has a service or device request in progress; the list is
        /// empty if none do.
        /// </summary>
        public List<string> GetOngoingSaleRequests()
        {
            List<string> ongoingSaleRequests = new List<string>();
            foreach (KeyValuePair<string, VimEpasSession> entry in sessionMap)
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

        private bool IsSaleDialogueInProgress(KeyValuePair<string, VimEpasSession> entry)
        {
            VimEpasSession session = entry.Value;
            return session.IsSaleServiceDialogueInProgress() || session.IsSaleDeviceDialogueInProgress();
        }

        private VimEpasSession CreateSessionIfNotExists(string ecrId)
        {
            if (sessionMap.ContainsKey(ecrId))
            {
                return sessionMap[ecrId];
            }

            VimEpasSession vimEpasSession = new VimEpasSession();
            sessionMap.Add(ecrId, vimEpasSession);
            return vimEpasSession;
        }
    }
}

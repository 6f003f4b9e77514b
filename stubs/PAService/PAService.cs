// Stand-in for the PA service, which is not part of this project: IPAService in memory. Tables and
// moderators come from its settings; any non-empty access token may create advice, moderators may also
// edit, no token gets nothing. Refusals return false. Subscribers are kept per session.
namespace PackageAdvicesService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using PackageAdvicesService.Entities;
    using PackageAdvicesWpfLib.PAServiceRef;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PAService : IPAService
    {
        private class StoredAdvice
        {
            public Advice Advice;
            public List<string> Tables;
            public bool Approved;
        }

        private readonly object sync = new object();
        private readonly List<string> tables;
        private readonly List<string> moderators;
        private readonly Dictionary<int, StoredAdvice> advices = new Dictionary<int, StoredAdvice>();
        private readonly Dictionary<string, IPAServiceCallback> subscribers = new Dictionary<string, IPAServiceCallback>();
        private int lastId;

        public PAService(IEnumerable<string> tables, IEnumerable<string> moderators)
        {
            this.tables = tables.ToList();
            this.moderators = moderators.ToList();
        }

        public List<FindAdviceResult> ShowMsiTableTips(string accessToken, string refreshToken, UserAccountType accountType,
                                                       string applicationCode, List<string> msiTableNameList)
        {
            List<FindAdviceResult> results;
            KeyValuePair<string, IPAServiceCallback>[] callbacks;
            lock (sync)
            {
                results = msiTableNameList.Select(table => new FindAdviceResult
                {
                    HeaderText = table,
                    Tips = advices.Values.Where(a => a.Approved && a.Tables.Contains(table, StringComparer.OrdinalIgnoreCase))
                                         .Select(a => a.Advice).ToList()
                }).ToList();
                callbacks = subscribers.ToArray();
            }
            foreach (var callback in callbacks)
            {
                try
                {
                    callback.Value.OnShowTips(results);
                }
                catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                {
                    lock (sync)
                    {
                        subscribers.Remove(callback.Key);
                    }
                }
            }
            return results;
        }

        public FindAdviceResult GetNotModaratedTableTips(string accessToken, string refreshToken, UserAccountType accountType,
                                                         string applicationCode)
        {
            lock (sync)
            {
                return new FindAdviceResult
                {
                    HeaderText = "Not moderated advice",
                    Tips = advices.Values.Where(a => !a.Approved).Select(a => a.Advice).ToList()
                };
            }
        }

        public bool SubmitTableAdvice(string accessToken, string refreshToken, UserAccountType accountType,
                                      string applicationCode, List<string> msiTableNameList, Advice advice)
        {
            if (!GetUserPermissions(accessToken, refreshToken, accountType).Cancreate)
            {
                return false;
            }
            lock (sync)
            {
                if (!advices.ContainsKey(advice.Id))
                {
                    advice.Id = ++lastId;
                }
                advices[advice.Id] = new StoredAdvice { Advice = advice, Tables = msiTableNameList };
                return true;
            }
        }

        public bool ApproveTableAdvice(string accessToken, string refreshToken, UserAccountType accountType,
                                       string applicationCode, Advice advice)
        {
            StoredAdvice stored;
            if (advice == null || !GetUserPermissions(accessToken, refreshToken, accountType).Canedit)
            {
                return false;
            }
            lock (sync)
            {
                if (!advices.TryGetValue(advice.Id, out stored))
                {
                    return false;
                }
                stored.Advice = advice;
                stored.Approved = true;
                return true;
            }
        }

        public List<MsiTable> GetMsiTables(string accessToken, string refreshToken, UserAccountType accountType)
        {
            return tables.Select(name => new MsiTable { Name = name }).ToList();
        }

        public Permissions GetUserPermissions(string accessToken, string refreshToken, UserAccountType accountType)
        {
            var signedIn = !string.IsNullOrEmpty(accessToken);
            return new Permissions { Cancreate = signedIn, Canedit = signedIn && moderators.Contains(accessToken) };
        }

        public bool Subscribe()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPAServiceCallback>();
            lock (sync)
            {
                subscribers[OperationContext.Current.SessionId] = callback;
                return true;
            }
        }

        public bool Unsubscribe()
        {
            lock (sync)
            {
                return subscribers.Remove(OperationContext.Current.SessionId);
            }
        }

        public string Ping(string name)
        {
            return string.Format("Pong, {0}", name);
        }
    }
}

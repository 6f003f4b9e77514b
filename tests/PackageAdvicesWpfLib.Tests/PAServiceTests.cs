/*
 * Hosts PAService in the test process over net.tcp on a free loopback port; xUnit builds a new
 * instance of the class for each test and disposes it afterwards, so each test gets a fresh host
 * and empty advice store. Tests reach it through PAServiceClient duplex proxies, each with its own
 * callback object, and also drive EditAdviceListViewModel against a live client. Rights come from
 * the access token: "moderator" is set up as the one moderator, and any other non-empty token such
 * as "creator" may only submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using PackageAdvicesService;
using PackageAdvicesService.Entities;
using PackageAdvicesWpfLib.Helpers;
using PackageAdvicesWpfLib.PAServiceRef;
using PackageAdvicesWpfLib.ViewModel;
using Xunit;

namespace PackageAdvicesWpfLib.Tests
{
    /// <summary>
    /// The service stand-in hosted in the test process on a loopback port, reached through PAServiceClient.
    /// </summary>
    public class PAServiceTests : IDisposable
    {
        /// <summary>
        /// With no synchronization context, callbacks run on a WCF thread, so OnShowTips can arrive
        /// while the test thread is blocked in WaitOne.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        private class Viewer : IPAServiceCallback
        {
            /// <summary>
            /// Set once per push; AutoResetEvent clears it again when a wait succeeds.
            /// </summary>
            public readonly AutoResetEvent Shown = new AutoResetEvent(false);
            public List<FindAdviceResult> Tips;

            public void OnShowTips(List<FindAdviceResult> tips)
            {
                Tips = tips;
                Shown.Set();
            }
        }

        private const UserAccountType Google = UserAccountType.Google;
        private readonly ServiceHost host;
        private readonly string address;

        public PAServiceTests()
        {
            // Port 0 makes the OS pick a free port, which is released again so the host can bind
            // it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            address = string.Format("net.tcp://localhost:{0}/PAService", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();
            // Three table names and one moderator token; the tests below rely on both lists.
            host = new ServiceHost(new PAService(new[] { "File", "Property", "Registry" }, new[] { "moderator" }));
            host.AddServiceEndpoint(typeof(IPAService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
        }

        public void Dispose()
        {
            // Abort shuts the host down at once instead of waiting for open sessions to finish.
            host.Abort();
        }

        /// <summary>
        /// Each call opens its own proxy, and so its own session and callback channel; with no
        /// viewer given it gets a throwaway one.
        /// </summary>
        private PAServiceClient Connect(IPAServiceCallback viewer = null)
        {
            return new PAServiceClient(new InstanceContext(viewer ?? new Viewer()), new NetTcpBinding(SecurityMode.None),
                                       new EndpointAddress(address));
        }

        private static Advice NewAdvice()
        {
            return new Advice { Subject = "Short keys", Link = "http://localhost/keys", Description = "Keep keys short.", Range = 100 };
        }

        [Fact]
        public void SubmittedAdviceIsModeratedThenPushedToViewers()
        {
            var viewer = new Viewer();
            Assert.True(Connect(viewer).Subscribe());
            var client = Connect();
            // "creator" may create but not edit, so the advice is stored unapproved for File and
            // Registry.
            Assert.True(client.SubmitTableAdvice("creator", null, Google, string.Empty, new List<string> { "File", "Registry" }, NewAdvice()));

            var moderator = new GoogleUser { AccessToken = "moderator" };
            // Tips are asserted right after construction, so the view model is expected to load
            // the pending list when it is built.
            var pendingList = new EditAdviceListViewModel(client, moderator) { TabName = "Not moderated list" };
            // Approve is expected to stay disabled until an item is selected.
            Assert.False(pendingList.ApproveAdviceCommand.CanExecute(null));
            var pending = pendingList.SelectedAdvice = Assert.Single(pendingList.Tips);
            Assert.True(pendingList.ApproveAdviceCommand.CanExecute(null));
            // The description is changed before approval, and later tips are expected to carry the
            // changed text.
            pending.Description = "Keep keys short and unique.";
            Assert.True(client.ApproveTableAdvice(moderator.AccessToken, null, Google, string.Empty, pending));
            // A second list built after approval should find nothing pending.
            Assert.Empty(new EditAdviceListViewModel(client, moderator).Tips);

            // Asking for Registry tips from yet another proxy returns them and also pushes the
            // same result to the subscribed viewer.
            var answer = Connect().ShowMsiTableTips(null, null, Google, string.Empty, new List<string> { "Registry" });
            // Waits up to five seconds for the one-way push to arrive.
            Assert.True(viewer.Shown.WaitOne(5000));
            foreach (var result in new[] { Assert.Single(answer), Assert.Single(viewer.Tips) })
            {
                Assert.Equal("Registry", result.HeaderText);
                Assert.Equal("Keep keys short and unique.", Assert.Single(result.Tips).Description);
            }
        }

        [Fact]
        public void PermissionsFollowTheAccessToken()
        {
            var client = Connect();
            var creator = client.GetUserPermissions("creator", null, Google);
            var moderator = client.GetUserPermissions("moderator", null, Google);
            var nobody = client.GetUserPermissions(null, null, Google);
            Assert.True(creator.Cancreate && !creator.Canedit);
            Assert.True(moderator.Cancreate && moderator.Canedit);
            Assert.False(nobody.Cancreate || nobody.Canedit);
        }

        [Fact]
        public void SubmitAndApproveWithoutTheRightAreRefused()
        {
            var client = Connect();
            // No access token means no create right, so the submit is refused.
            Assert.False(client.SubmitTableAdvice(null, null, Google, string.Empty, new List<string> { "File" }, NewAdvice()));
            Assert.True(client.SubmitTableAdvice("creator", null, Google, string.Empty, new List<string> { "File" }, NewAdvice()));
            var pending = client.GetNotModaratedTableTips("moderator", null, Google, string.Empty).Tips.Single();
            // "creator" lacks the edit right, so the approval is refused and the advice must still
            // be pending afterwards.
            Assert.False(client.ApproveTableAdvice("creator", null, Google, string.Empty, pending));
            Assert.Single(client.GetNotModaratedTableTips("moderator", null, Google, string.Empty).Tips);
        }

        [Fact]
        public void PendingListWithoutAnAccessTokenCallsNothing()
        {
            // With no access token and a null client, the list is expected to make no call and
            // leave Tips null.
            Assert.Null(new EditAdviceListViewModel(null, new GoogleUser()).Tips);
        }

        [Fact]
        public void MsiTablesAreTheConfiguredOnes()
        {
            var tables = Connect().GetMsiTables("creator", null, Google);
            // The names come back in the order they were given to the service.
            Assert.Equal(new[] { "File", "Property", "Registry" }, tables.Select(t => t.Name));
        }

        [Fact]
        public void PingNamesTheCallerAndUnsubscribedViewersGetNoTips()
        {
            var viewer = new Viewer();
            var viewerClient = Connect(viewer);
            Assert.Contains("viewer", viewerClient.Ping("viewer"));
            Assert.True(viewerClient.Subscribe());
            Assert.True(viewerClient.Unsubscribe());
            Connect().ShowMsiTableTips(null, null, Google, string.Empty, new List<string> { "File" });
            // After Unsubscribe the viewer must get no push; half a second is allowed for one to
            // show up.
            Assert.False(viewer.Shown.WaitOne(500));
        }
    }
}

/*
 * Runs the social features end to end: exchanges, shares, contact invites, trades and
 * notifications. Each test class works against a StartedProgram in which Ann signs up and logs in
 * through the program's own IZalmetoService. Friends are separate ZalmetoService instances with
 * their own config folders and messengers, talking to the same server, so what Ann does in the
 * program can be checked from their side and the other way round. Helpers write real JPEGs under
 * the app data folder and upload them, Ann's through the program's upload repository and a
 * friend's straight through that friend's service. Each test class is in the LocalDB collection,
 * so they run one at a time over the shared Mvx container and local database.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.Wpf.PhotoUtilities;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Utility.Cryptography;
using Zalmeto.UI.ViewModels;
using Zalmeto.UI.ViewModels.DisplayItems;
using static Zalmeto.Tests.StartedProgram;

namespace Zalmeto.Tests
{
    // The started program signed in as Ann, and friends made with their own ZalmetoService on the same stand-in.
    public abstract class SocialTestBase : IDisposable
    {
        /// <summary>
        /// Field initializer: the program starts before the base constructor body, so Ann's service
        /// can be resolved from the container there.
        /// </summary>
        internal readonly StartedProgram Program = new StartedProgram();
        protected readonly IZalmetoService Ann;

        protected SocialTestBase()
        {
            Ann = Mvx.Resolve<IZalmetoService>();
            // Every test starts with Ann both registered and logged in.
            Assert.True(Ann.CreateAccount("Ann", "ann@example.com", "secret1").Succeed);
            Assert.True(Ann.Login("ann@example.com", "secret1", "PF", "1.0.0").Succeed);
        }

        public void Dispose()
        {
            Program.Dispose();
        }

        protected ZalmetoService Friend(string name, string email)
        {
            var logger = new TestLogger();
            // Each friend keeps its settings in a folder under the program's app data named by its
            // address, apart from Ann's and from each other's, and uses the same server URLs.
            var config = new TestConfiguration(Path.Combine(Program.AppData, email), Program.Server.ZalmetoUrl, Program.Server.ZeusUrl);
            // A new messenger hub per friend keeps its messages away from the program's
            // subscribers, such as the badge and notification listeners the tests wait on.
            var friend = new ZalmetoService(config, new MvxFileStore(), new WpfPhotoUtilities(), new CryptUtility(), logger, new MvxMessengerHub(), new AWSService(logger));
            Assert.True(friend.CreateAccount(name, email, "secret1").Succeed);
            return friend;
        }

        // A JPEG on disk where Photo.FullPath (Path + "\" + Name) points.
        protected Photo NewPhoto(string name, DateTime taken)
        {
            var photo = new Photo { Path = Path.Combine(Program.AppData, "photos"), Name = name, TakenDate = taken };
            PhotoJob.Jpeg(photo.FullPath, taken);
            return photo;
        }

        // One of Ann's photos, backed up by the program.
        protected Photo AnnsUploaded(string name, DateTime taken)
        {
            var photo = NewPhoto(name, taken);
            // UploadPhotos fills in ZalmetoId on the same object, which the assert below relies
            // on.
            Mvx.Resolve<IUploadRepository>().UploadPhotos(new List<Photo> { photo });
            Assert.NotNull(photo.ZalmetoId);
            return photo;
        }

        protected Photo Uploaded(ZalmetoService owner, string name, DateTime taken)
        {
            var photo = NewPhoto(name, taken);
            // A friend's upload goes straight through its service, which returns the id; the
            // caller stores it on the photo.
            photo.ZalmetoId = owner.UploadPhoto(photo);
            Assert.NotNull(photo.ZalmetoId);
            return photo;
        }

        protected static Share ShareOf(Photo photo, string email)
        {
            // Only the email is set on the invitee, which serves both for friends with accounts
            // and for Erin's address without one.
            return new Share { Photos = new List<Photo> { photo }, Invitees = new List<Contact> { new Contact { Email = email } } };
        }
    }

    [Collection("LocalDB")]
    public class ExchangeJobTests : SocialTestBase
    {
        [Fact]
        public async Task PhotosAFriendSharedShowAsTheirExchangeAndDownloadToMyPictures()
        {
            var bob = Friend("Bob", "bob@example.com");
            var day = new DateTime(2014, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            var share = ShareOf(Uploaded(bob, "sea.jpg", day), "ann@example.com");
            share.Photos.Add(Uploaded(bob, "sand.jpg", day));
            // false as the second argument makes this a plain share; TradesLoaded passes true for
            // a trade.
            Assert.NotNull(bob.StartShare(share, false));
            var pictures = Path.Combine(Program.AppData, "Pictures");
            // The user-dirs.dirs file in the app data folder names the Pictures folder, so
            // downloads land in a known place under the test folder.
            File.WriteAllText(Path.Combine(Program.AppData, "user-dirs.dirs"), "XDG_PICTURES_DIR=\"" + pictures + "\"\n");

            // One People cluster per person exchanging photos with Ann; here Bob is the only one.
            var friends = await Mvx.Resolve<IPhotoRepository>().GetAllPeopleClustersAsync();

            var exchange = friends.Single();
            Assert.Equal(ClusterType.People, exchange.Type);
            Assert.Equal("Bob", exchange.Title);
            var collect = Mvx.Resolve<CollectViewModel>();
            collect.OpenExchange(exchange);
            var gallery = collect.ExchangePhotoGalleryViewModel;
            // The single share group is marked as received, since Bob sent it to Ann.
            Assert.True(gallery.ShareGroups.Single().IsReceived);
            gallery.SelectAllPhotos();
            // Downloading is finished once a Success notification is published.
            Published<NotificationMessage>(gallery.Downloads, m => m.NotificationType == NotificationTypeEnum.Success);
            // Files go into a Zalmeto_ folder named by today's local date, for example
            // Zalmeto_07012014 for July 1, 2014.
            var files = Directory.GetFiles(Path.Combine(pictures, "Zalmeto_" + DateTime.Now.ToString("MMddyyyy")));
            Assert.Equal(new[] { "sand.jpg", "sea.jpg" }, files.Select(Path.GetFileName).OrderBy(n => n));
            using (var web = new WebClient())
            {
                // Each downloaded file must equal, byte for byte, what the server serves at the
                // photo's URL; both sides are sorted, so download order does not matter.
                Assert.Equal(exchange.Photos.Select(p => Convert.ToBase64String(web.DownloadData(p.Url))).OrderBy(b => b),
                    files.Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).OrderBy(b => b));
            }

            // One of them opened in the tab's light box and shared on from its header.
            var carol = Friend("Carol", "carol@example.com");
            // Opens the exchange in the light box at its first photo; the share from its header
            // goes from Ann to Carol.
            collect.Open(exchange, exchange.Photos[0]);
            var header = collect.LightBoxViewModel.HeaderViewModel;
            header.ShowShareCommand.Execute(null);
            // Typing the address and then pressing Enter adds it as an invitee.
            header.ShareViewModel.UpdateSuggestCommand.Execute("carol@example.com");
            header.ShareViewModel.AddInviteeByKeyDownCommand.Execute(null);
            Published<NotificationMessage>(() => header.ShareCommand.Execute(true), m => m.Message == "SinglePhotoShared");
            var received = carol.FetchExchangedPhotosForContactUid(Ann.GetUserId()).Single();
            // Carol receives exactly that photo, under the same server id it has in Bob's
            // exchange.
            Assert.Equal(exchange.Photos[0].ZalmetoId, received.photos.Single().pid);
        }

        // Photos shared with an address that has no account are listed under it, fetched four a page until a page
        // comes back short.
        [Fact]
        public async Task PhotosSharedWithAnAddressWithoutAnAccountAreFetchedPageByPage()
        {
            var day = new DateTime(2014, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            // Five photos: at four a page the second page returns one, and the fetch stops there.
            var photos = Enumerable.Range(1, 5).Select(i => AnnsUploaded(i + ".jpg", day)).ToList();
            // Erin has no account, so the server keeps the share under her address.
            Assert.NotNull(Ann.StartShare(new Share { Photos = photos, Invitees = new List<Contact> { new Contact { Email = "erin@example.com" } } }, false, false, null, null));

            var friends = await Mvx.Resolve<IPhotoRepository>().GetAllPeopleClustersAsync();

            var erin = friends.Single();
            // With no account behind it, the cluster's Id and Title are both the address.
            Assert.Equal(new[] { "erin@example.com", "erin@example.com" }, new[] { erin.Id, erin.Title });
            Assert.Equal(photos.Select(p => p.ZalmetoId).OrderBy(id => id), erin.Photos.Select(p => p.ZalmetoId).OrderBy(id => id));
        }
    }

    [Collection("LocalDB")]
    public class ShareJobTests : SocialTestBase
    {
        // The header's share popup over an album's selected photos: a contact from the local database, a new address,
        // and a mistyped one that is left out.
        [Fact]
        public void PhotosSharedFromTheHeaderReachAFriendsAccountAndTheAddressesAreKept()
        {
            var bob = Friend("Bob", "bob@example.com");
            // Bob and Gina are in the local contacts, so typing bo suggests Bob; Gina is saved but
            // never chosen.
            Mvx.Resolve<IContactRepository>().SaveContact2DB(new Contact { Email = "bob@example.com", Name = "Bob" });
            Mvx.Resolve<IContactRepository>().SaveContact2DB(new Contact { Email = "gina@example.com", Name = "Gina" });
            var day = new DateTime(2014, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            var photos = new List<Photo> { NewPhoto("beach.jpg", day), NewPhoto("sea.jpg", day) };
            // Built by the container, so the page's view models get the program's services.
            var gallery = Mvx.IocConstruct<PhotoJob.GalleryPage>().PhotoGalleryViewModel;
            // The photos have never been uploaded, yet Bob receives them by server id below, so
            // sharing from the header uploads them and fills in their ZalmetoId.
            gallery.InitPhotoData(new Cluster { Title = "photos", Type = ClusterType.Local, Photos = photos }, photos);
            gallery.SelectAllPhotos();
            var header = gallery.HeaderViewModel;

            header.ShowShareCommand.Execute(null);
            var dialog = header.ShareViewModel;
            dialog.UpdateSuggestCommand.Execute("bo");
            dialog.AddInviteeByClickCommand.Execute(dialog.Suggestions.First(c => c.Email == "bob@example.com"));
            dialog.UpdateSuggestCommand.Execute("erin@example.com");
            dialog.AddInviteeByKeyDownCommand.Execute(null);
            dialog.UpdateSuggestCommand.Execute("frank@example");
            dialog.AddInviteeByKeyDownCommand.Execute(null);
            // The mistyped address is kept in the list as an InvalidContact, at index 2 after Bob
            // and Erin.
            Assert.IsType<InvalidContact>(dialog.Invitees[2]);
            Published<NotificationMessage>(() => header.ShareCommand.Execute(true), m => m.Message == "PhotoShared" && m.Params == "2");

            // Sharing closes the popup and marks both photos as Shared.
            Assert.False(header.ShowShare);
            Assert.All(photos, p => Assert.True(p.Shared));
            var received = bob.FetchExchangedPhotosForContactUid(Ann.GetUserId()).Single();
            Assert.Equal(photos.Select(p => p.ZalmetoId).OrderBy(id => id), received.photos.Select(p => p.pid).OrderBy(id => id));
            // Only the addresses actually shared with are stored as invitee contacts in the local
            // database.
            var invited = Mvx.Resolve<ILocalDB>().FetchAllInviteeContacts().Select(c => c.Email).ToList();
            Assert.Contains("bob@example.com", invited);
            Assert.Contains("erin@example.com", invited);
            Assert.DoesNotContain("frank@example", invited);
            Assert.DoesNotContain("gina@example.com", invited); // a contact not shared with is not invited
        }

        [Fact]
        public void AShareTheServerRefusesThrowsAndLeavesThePhotosUnshared()
        {
            var photo = AnnsUploaded("beach.jpg", new DateTime(2014, 7, 1, 12, 0, 0, DateTimeKind.Utc));

            var toMyself = ShareOf(photo, "ann@example.com");
            // Sharing with her own address is refused, and ReportTrade turns that into a plain
            // Exception (Assert.Throws needs the exact type) before the photo is marked.
            Assert.Throws<Exception>(() => Mvx.Resolve<ITradeRepository>().ReportTrade(toMyself, false, false, null, null));
            Assert.False(photo.Shared);
        }
    }

    [Collection("LocalDB")]
    public class InviteJobTests : SocialTestBase
    {
        // Stands in for the Windows-only address-book import (login windows), asked by provider.
        internal class AddressBook : IImportContactService
        {
            /// <summary>
            /// Each provider asked, in order, so a test can check which import ran and how often.
            /// </summary>
            public readonly List<ContactProvider> Asked = new List<ContactProvider>();

            public ICollection<Contact> GetFriendsListByContactProvider(ContactProvider provider)
            {
                Asked.Add(provider);
                // The same two contacts for every provider, each tagged with the provider asked;
                // in the invite test Bob has an account and Carol does not.
                return new List<Contact>
                {
                    new Contact { Email = "bob@example.com", Name = "Bob", Provider = provider },
                    new Contact { Email = "carol@example.com", Name = "Carol", Provider = provider }
                };
            }
        }

        [Fact]
        public void AnImportedContactWithAnAccountIsInvitedAcceptsAndBothAreFriends()
        {
            var book = new AddressBook();
            // Registered before InviteViewModel is resolved, so its import uses this book.
            Mvx.RegisterSingleton<IImportContactService>(book);
            var bob = Friend("Bob", "bob@example.com");
            var invite = Mvx.Resolve<InviteViewModel>();

            invite.ImportHotmailCommand.Execute(null);

            Assert.Equal(ContactProvider.Hotmail, book.Asked.Single());
            // Imported contacts are saved in the background; the wait is for the local database to
            // hold both.
            Until(() => Mvx.Resolve<ILocalDB>().FetchContactByType(ContactProvider.Hotmail).Count == 2);
            Assert.Equal(new[] { "Bob", "Carol" }, invite.MyContactsToInvite.Select(c => c.MyContact.Name));
            // IsOnZalmeto is true only for Bob, whose account Friend created.
            Assert.Equal(new[] { true, false }, invite.MyContactsToInvite.Select(c => c.MyContact.IsOnZalmeto));
            invite.MyContactsToInvite[0].InviteCommand.Execute(null);
            // Index 0 lists invited contacts; it shows Bob once the invite has gone out.
            invite.SelectIndex = 0;
            Until(() => invite.InvitedContacts.Count == 1);
            Assert.Equal("bob@example.com", invite.InvitedContacts[0].Email);

            // From Bob's side: the invite came from Ann's address, and he accepts it with the
            // identity type it arrived with.
            var received = bob.FetchReceivedInvites(InviteContactStatus.invited, null).Single();
            Assert.Equal("ann@example.com", received.contactInfo);
            Assert.True(bob.UpdateReceivedInvite("accept", received.contactInfo, received.identityType));
            // Index 2 lists friends, which shows Bob once his accept has reached the server.
            invite.SelectIndex = 2;
            Until(() => invite.MyFriends.Count == 1);
            Assert.Equal("Bob", invite.MyFriends[0].Name);
            Assert.Equal("ann@example.com", bob.FetchConnectedUsers().Single().email);
        }

        [Fact]
        public async Task ARequestIsAcceptedAtOnceAndAnIgnoredOneIsSentOnLeavingTheTabUnlessUndone()
        {
            var bob = Friend("Bob", "bob@example.com");
            var carol = Friend("Carol", "carol@example.com");
            var dave = Friend("Dave", "dave@example.com");
            var ann = new List<Contact> { new Contact { Email = "ann@example.com" } };
            // Three pending requests for Ann, all sent before the invite page loads.
            Assert.True(await bob.SendInvite(ann, "") && await carol.SendInvite(ann, "") && await dave.SendInvite(ann, ""));
            var invite = Mvx.Resolve<InviteViewModel>();

            invite.OnLoaded();
            Until(() => invite.RequestedContacts.Count == 3);
            // Accepting goes to the server at once and publishes the badge with the two requests
            // still open.
            Published<NewFriendRequestMessage>(() => invite.RequestedContacts[0].AcceptRequestCommand.Execute(null), m => m.Count == 2);
            invite.RequestedContacts[1].IgnoreRequestCommand.Execute(null);
            invite.RequestedContacts[2].IgnoreRequestCommand.Execute(null);
            // Undo takes Dave's ignore back, so only Carol's ignore is waiting to be sent.
            invite.RequestedContacts[2].UndoRequestCommand.Execute(null);
            Assert.Equal("ann@example.com", bob.FetchConnectedUsers().Single().email);
            // Carol's ignore has not reached the server yet; it is sent only on leaving the tab.
            Assert.Equal(InviteContactStatus.invited, carol.FetchSentInvites(InviteContactStatus.all).Single().status);

            // Each answer goes once, also when switching on to another tab: the badge counts Dave's request.
            var badges = new ConcurrentQueue<int>();
            using (Mvx.Resolve<IMvxMessenger>().Subscribe<NewFriendRequestMessage>(m => badges.Enqueue(m.Count), MvxReference.Strong))
            {
                invite.SelectIndex = 2;
                // Leaving the tab sends Carol's ignore and publishes a badge of 1 for Dave's
                // remaining request.
                Until(() => badges.Count > 0 && carol.FetchSentInvites(InviteContactStatus.all).Single().status == InviteContactStatus.ignored && invite.MyFriends.Count == 1);
                invite.SelectIndex = 0;
                // Coming back must send nothing again: the spin waits up to two seconds for a
                // second badge, its result is ignored, and the assert below checks that none came.
                SpinWait.SpinUntil(() => badges.Count > 1, 2000);
            }
            Assert.Equal(new[] { 1 }, badges);
            // Bob's accept was sent once, not again on leaving the tab.
            Assert.Single(bob.GetAllNotifications(), n => n.type == "invite_accepted");
            Assert.Equal("Bob", invite.MyFriends[0].Name);
            Assert.Equal(InviteContactStatus.invited, dave.FetchSentInvites(InviteContactStatus.all).Single().status);
        }

        // The program's contact repository, recording the invite type each request is accepted with.
        private class AcceptedTypes : RealProxy
        {
            /// <summary>
            /// The second argument of each AcceptInviteAsync call, in call order.
            /// </summary>
            public readonly List<string> Types = new List<string>();
            /// <summary>
            /// Resolved in a field initializer, before the proxy is registered in its place, so
            /// this is the program's own repository and forwarded calls do not loop back into the
            /// proxy.
            /// </summary>
            private readonly IContactRepository _repository = Mvx.Resolve<IContactRepository>();

            public AcceptedTypes() : base(typeof(IContactRepository)) { }

            public override IMessage Invoke(IMessage msg)
            {
                // Every interface call arrives here as a message; only AcceptInviteAsync is
                // recorded, and every call is then forwarded with its arguments unchanged.
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "AcceptInviteAsync")
                    Types.Add((string)call.Args[1]);
                // The real result is handed back through the transparent proxy, with no out
                // arguments.
                return new ReturnMessage(call.MethodBase.Invoke(_repository, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ARequestIsAcceptedWithTheInviteTypeItCameWith()
        {
            var accepted = new AcceptedTypes();
            // From here on the container hands out the proxy, so anything that resolves
            // IContactRepository goes through Invoke.
            Mvx.RegisterSingleton((IContactRepository)accepted.GetTransparentProxy());
            var request = new DisplayReceivedContacts { Name = "Bob", Email = "bob-facebook-id", InviteType = "facebook" };

            request.AcceptRequestCommand.Execute(null);

            // The accept runs in the background, so the test waits for the recorded call.
            Until(() => accepted.Types.Count == 1);
            Assert.Equal("facebook", accepted.Types.Single());
        }
    }

    [Collection("LocalDB")]
    public class TradeJobTests : SocialTestBase
    {
        private static readonly DateTime Day = new DateTime(2014, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        // Trades are kept in the process's one local database: each test's own event ids.
        private readonly string _annEvent = "event-" + Guid.NewGuid().ToString("N");
        private readonly string _annParty = "party-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Set by TradesLoaded; in tests that do not call it, it stays null.
        /// </summary>
        private ZalmetoService _bob;

        // Bob trades a photo of that day with Ann; Ann offers one to Carol, who has no account yet.
        private CollectViewModel TradesLoaded(out NewTradeRequestMessage badge)
        {
            _bob = Friend("Bob", "bob@example.com");
            // Bob's trade share carries two event ids, bob-event and this test's _annEvent; true
            // marks it as a trade.
            Assert.NotNull(_bob.StartShare(ShareOf(Uploaded(_bob, "bob.jpg", Day), "ann@example.com"), true, false, "bob-event", _annEvent));
            // Ann's own trade with Carol, who has no account, under _annParty.
            Mvx.Resolve<ITradeRepository>().ReportTrade(ShareOf(AnnsUploaded("ann.jpg", Day), "carol@example.com"), true, false, _annParty, "carol-party");
            // Kept off, so loading the tab shows no first-time setup dialog.
            Mvx.Resolve<Zalmeto.Core.Plugins.Configuration.IConfiguration>().ShowFirstTimeSetupDialog = false;
            var collect = Mvx.Resolve<CollectViewModel>();
            // Loading publishes the new-trade badge, which is handed back to the caller through
            // the out parameter.
            badge = Published<NewTradeRequestMessage>(() => collect.OnLoadedCommand.Execute(null));
            // Three trades: Bob's offer, the pending one with Carol, and a suggestion for the day
            // both have photos of.
            Until(() => collect.TradeViewModel.Clusters != null && collect.TradeViewModel.Clusters.Count == 3);
            return collect;
        }

        [Fact]
        public void TheTradeTabShowsMatchedPendingAndSuggestedTrades()
        {
            NewTradeRequestMessage badge;
            // Each trade here has exactly one line; they are keyed by trade id.
            var lines = TradesLoaded(out badge).TradeViewModel.Clusters.ToDictionary(t => t.Trade.Id, t => t.TradeLines.Single());

            // The badge counts the one offer waiting for Ann's answer.
            Assert.Equal(1, badge.Count);
            var offer = lines[_annEvent];
            Assert.Equal(new object[] { "Bob", TradeLineType.SetupByOtherPeople, 1, true }, new object[] { offer.Title, offer.Type, offer.Received, offer.RequiresProcessing });
            var pending = lines[_annParty];
            Assert.Equal(new object[] { "carol@example.com", TradeLineState.WaitForJoin, 1, false }, new object[] { pending.Title, pending.State, pending.Given, pending.RequiresProcessing });
            // The suggestion's id is built from the date as day- plus yyyyMMdd, so July 1, 2014
            // gives day-20140701.
            var suggested = lines["day-20140701"];
            Assert.Equal(new object[] { "Bob", TradeLineType.ServerSuggest }, new object[] { suggested.Title, suggested.Type });
        }

        // The trade's pickers as their views bind them: the photo picker is cancelled the first time, then every
        // photo it proposes is unselected, picked and sent on with Next; the friend picker goes Back when it comes
        // third, else it is given Dave's address.
        private class PhotoPicker : Dialogs
        {
            public override bool? ShowDialog(UiDialogServiceRequest request)
            {
                // The base records the request first, so Shown.Count includes the current dialog:
                // 1 on the first, 3 on the third.
                base.ShowDialog(request);
                var friends = request.Context as TradeSelectFriendViewModel;
                if (friends != null && Shown.Count == 3)
                {
                    // Back returns false, and the trade flow then shows the photo picker again.
                    friends.GoBackCommand.Execute(null);
                    return false;
                }
                if (friends != null)
                {
                    friends.UpdateSuggestCommand.Execute("dave@example.com");
                    friends.SubmitCommand.Execute(null);
                    return true;
                }
                // Any dialog that is not the friend picker is taken to be the photo picker.
                var picker = (TradeSelectPhotoesViewModel)request.Context;
                var next = picker.NextCommand;
                if (Shown.Count == 1)
                {
                    picker.CancelCommand.Execute(null);
                    return false;
                }
                // Unselecting before selecting all makes the outcome independent of what was
                // selected before.
                picker.UnselectAllCommand.Execute(null);
                picker.SelectAllCommand.Execute(null);
                next.Execute(null);
                return true;
            }
        }

        [Fact]
        public void AnOfferIsAnsweredWithThePhotosOfThatDayAndTheFriendReceivesThem()
        {
            var picker = new PhotoPicker();
            Mvx.RegisterSingleton<IUiDialogService>(picker);
            NewTradeRequestMessage badge;
            var trades = TradesLoaded(out badge).TradeViewModel;
            var offer = trades.Clusters.Single(t => t.Trade.Id == _annEvent).TradeLines.Single();

            // First run: the picker is cancelled, and the line is left as an Offer.
            trades.TradeLineActionCommand.Execute(offer);
            Assert.Equal(TradeLineState.Offer, offer.State);
            // Second run picks all of that day's photos and sends them, ending in TradeSuccess.
            Published<NotificationMessage>(() => trades.TradeLineActionCommand.Execute(offer), m => m.Message == "TradeSuccess");

            Assert.Equal(2, picker.Shown.Count);
            Assert.Equal(new object[] { TradeLineState.Close, TradeLineType.Sent, true }, new object[] { offer.State, offer.Type, offer.TradeLine.Handled });
            var sent = ((TradeSelectPhotoesViewModel)picker.Shown[1]).SelectedPhotos.Single();
            // Name may hold backslashes; they are turned into slashes so GetFileName also splits
            // them on Mono.
            Assert.Equal("ann.jpg", Path.GetFileName(sent.Name.Replace('\\', '/')));
            var received = _bob.FetchExchangedPhotosForContactUid(Ann.GetUserId()).SelectMany(s => s.photos).Select(p => p.pid);
            Assert.Contains(sent.ZalmetoId, received);
            // Polled again, the line both have shared on is complete, no longer an offer.
            Mvx.Resolve<ITradeRepository>().CheckTradeNow();
            Until(() => trades.Clusters.Single(t => t.Trade.Id == _annEvent).TradeLines.Single().State == TradeLineState.Complete);
            Assert.Equal("Gave 1 received 1.", trades.Clusters.Single(t => t.Trade.Id == _annEvent).TradeLines.Single().TradeMessage);
            // Viewed, it signs the browser in with the saved credential and ends on the photos exchanged with Bob.
            Mvx.Resolve<IAuthenticateRepository>().SaveCredential(new Credential { Type = LoginType.Cloud, Token = Ann.Login("ann@example.com", "secret1", "PF", "1.0.0").Token });
            // Acting on the complete line opens the browser; the URL it is sent to is read back
            // from picker.Browsed.
            trades.TradeLineActionCommand.Execute(trades.Clusters.Single(t => t.Trade.Id == _annEvent).TradeLines.Single());
            var browser = (HttpWebRequest)WebRequest.Create(picker.Browsed.Single());
            // A cookie container keeps the session cookies set while the request follows redirects
            // to the exchange page.
            browser.CookieContainer = new CookieContainer();
            using (var page = new StreamReader(browser.GetResponse().GetResponseStream()))
                Assert.Contains("bob.jpg", page.ReadToEnd());
        }

        [Fact]
        public void MoreFriendsInvitedToATradeReceiveItsPhotosAndAreListedOnIt()
        {
            var picker = new PhotoPicker();
            Mvx.RegisterSingleton<IUiDialogService>(picker);
            NewTradeRequestMessage badge;
            var trades = TradesLoaded(out badge).TradeViewModel;
            var party = (DisplayTrade)trades.Clusters.Single(t => t.Trade.Id == _annParty);

            trades.InviteMorePeopleCommand.Execute(party); // the photos' pick is cancelled: nothing is sent
            // Second run: photo picker, then the friend picker (third dialog, Back), the photo
            // picker again, and the friend picker given Dave's address and submitted.
            Published<NotificationMessage>(() => trades.InviteMorePeopleCommand.Execute(party), m => m.Message == "Photos Shared");

            Assert.Equal(5, picker.Shown.Count); // after Back from the friends, the photos are picked again

            // The new line for Dave is listed before Carol's.
            Assert.Equal(new[] { "dave@example.com", "carol@example.com" }, party.TradeLines.Select(l => l.Contact.Email));
            var pending = Ann.FetchPendingTrades().Single(t => t.cluster_id == _annParty).pendings;
            // Both addresses are now pending on the party trade on the server; they are sorted
            // because the server's order is not under test.
            Assert.Equal(new[] { "carol@example.com", "dave@example.com" }, pending.Select(p => p.matchEmail).OrderBy(e => e));
            // Dave receives the trade's single photo.
            Assert.Equal(party.Trade.Photos.Single().ZalmetoId, pending.Single(p => p.matchEmail == "dave@example.com").itemsShared.Single().pid);
        }

        // A trade saved before the trade tab has loaded its trades is left for that load to show.
        [Fact]
        public void ATradeSavedBeforeTheTradeTabLoadsIsLeftForTheLoad()
        {
            var tab = Mvx.Resolve<CollectViewModel>();

            // The tab has not run its load, so the message must not create the trade list.
            Mvx.Resolve<IMvxMessenger>().Publish(new TradeMessage(this, new Trade(_annParty)));

            Assert.Null(tab.TradeViewModel.Clusters);
        }

        // The photo picker as its view shows it before Next is bound: a photo picked, then the picker again after Back.
        [Fact]
        public void ThePhotosPickedBeforeBackAreStillPickedWhenThePhotoPickerComesAgain()
        {
            var trade = new Trade { Photos = new List<Photo> { NewPhoto("sea.jpg", Day), NewPhoto("sand.jpg", Day) } };
            var first = Mvx.Resolve<TradeSelectPhotoesViewModel>();
            // The first pick starts with nothing selected; the first photo is then picked.
            first.Init(trade, new List<Photo>(), null);
            first.SelectPhotoCommand.Execute(first.Photos.First());

            var again = Mvx.Resolve<TradeSelectPhotoesViewModel>();
            again.Init(trade, first.SelectedPhotos, null, true);

            // Only the photo picked before stays selected, and Next can run with that one photo
            // selected.
            Assert.Equal(new[] { true, false }, again.Photos.Select(p => p.Selected));
            Assert.True(again.NextCommand.CanExecute(null));
        }

        // The friend picker as its view drives it: an address typed, the box cleared, then Finish.
        [Fact]
        public void AnAddressTypedAndClearedInTheFriendPickerIsNotInvited()
        {
            var friends = Mvx.Resolve<TradeSelectFriendViewModel>();
            friends.Init(Mvx.Resolve<IContactRepository>().GetAllContacts(false), new Trade(), true);

            friends.UpdateSuggestCommand.Execute("gina@example.com");
            // Clearing the box must drop the typed address rather than leave it to be added on
            // Finish.
            friends.UpdateSuggestCommand.Execute("");
            friends.SubmitCommand.Execute(null);

            Assert.Empty(friends.Invitees);
        }

        [Fact]
        public void ARemindMailsTheFriendWhoHasNotTradedBack()
        {
            NewTradeRequestMessage badge;
            var trades = TradesLoaded(out badge).TradeViewModel;
            var pending = trades.Clusters.Single(t => t.Trade.Id == _annParty).TradeLines.Single();

            // Acting on a pending line opens the remind box.
            trades.TradeLineActionCommand.Execute(pending);
            Assert.True(pending.ShowRemind);
            Published<NotificationMessage>(() => pending.RemindMessageViewModel.SendReminderCommand.Execute(null), m => m.Message == "ReminderSuccess");

            // The server records the mails it sends; exactly one trade reminder went out, and it
            // went to Carol.
            var mail = Program.Server.SentMails().Single(m => m.Kind == "trade-reminder");
            Assert.Equal("carol@example.com", mail.To);
            // The text holds the count of photos given (1) and the message from the remind box.
            Assert.Contains("Ann is waiting for your 1 photos: " + pending.RemindMessageViewModel.Message, mail.Text);
        }

        [Fact]
        public void AnOfferPutOffForLaterStaysHandledWhenTheTradesArePolledAgain()
        {
            NewTradeRequestMessage badge;
            var trades = TradesLoaded(out badge).TradeViewModel;
            var offer = trades.Clusters.Single(t => t.Trade.Id == _annEvent).TradeLines.Single();

            // Putting the offer off marks its line as handled, so the next poll does not count it.
            trades.IgnoreSuggestionCommand.Execute(offer);
            var again = Published<NewTradeRequestMessage>(Mvx.Resolve<ITradeRepository>().CheckTradeNow);

            // 1 from the first load, 0 after the poll.
            Assert.Equal(new[] { 1, 0 }, new[] { badge.Count, again.Count });
        }
    }

    [Collection("LocalDB")]
    public class NotificationJobTests : SocialTestBase
    {
        [Fact]
        public async Task TheFriendRequestPollPublishesTheBadgeCountAfterAnInvite()
        {
            var bob = Friend("Bob", "bob@example.com");
            Assert.True(await bob.SendInvite(new List<Contact> { new Contact { Email = "ann@example.com" } }, ""));
            // Creating the contact repository here is what lets it answer the start message below
            // with a friend-request poll.
            Mvx.Resolve<IContactRepository>();

            // The poll counts Bob's one invite and publishes it as the badge.
            var badge = Published<NewFriendRequestMessage>(() => Mvx.Resolve<IMvxMessenger>().Publish(new SystemInitiateMessage(this)));

            Assert.Equal(1, badge.Count);
        }

        [Fact]
        public async Task TheFriendRequestPollSignsInAgainWithTheTokenWhenTheSessionHasExpired()
        {
            var bob = Friend("Bob", "bob@example.com");
            Assert.True(await bob.SendInvite(new List<Contact> { new Contact { Email = "ann@example.com" } }, ""));
            Mvx.Resolve<IContactRepository>(); // made now, so it hears the start message below
            // The server forgets its sessions, so the poll has to sign in again with the saved
            // token before it can count Bob's invite.
            Program.Server.ExpireSessions();

            var badge = Published<NewFriendRequestMessage>(() => Mvx.Resolve<IMvxMessenger>().Publish(new SystemInitiateMessage(this)));

            Assert.Equal(1, badge.Count);
        }

        [Fact]
        public async Task ServerNotificationsArePublishedOnceKeptAndMarkedConsumed()
        {
            var bob = Friend("Bob", "bob@example.com");
            Assert.True(await bob.SendInvite(new List<Contact> { new Contact { Email = "ann@example.com" } }, ""));
            var notifications = Mvx.Resolve<INotificationRepository>();

            // Fetching with true publishes a NotificationReceivedMessage that holds the
            // notifications new to the program.
            var received = Published<NotificationReceivedMessage>(() => notifications.GetAllNotifications(true));

            var invite = received.NewNotifications.Single();
            Assert.Equal("invite", invite.Type);
            Assert.Equal("Bob", ((FriendRequestNotificationData)invite.Data).fullname);
            // On the server Bob's invite is now Consumed, so it is not handed out as new again.
            Assert.Equal(ZalmetoNotificationStatus.Consumed, Ann.GetAllNotifications().Single().status);
            // A second fetch still returns it, exactly once, from what the program kept.
            Assert.Single(notifications.GetAllNotifications(true), n => n.Id == invite.Id);
        }

        [Fact]
        public void TheTrayPopupForFriendRequestsSwitchesToTheRequestsTab()
        {
            var popup = Mvx.Resolve<Zalmeto.UI.ViewModels.ViewModels.NotificationViewModel>();
            // A tray popup for new friend requests, with a count of 2.
            popup.Type = Zalmeto.UI.ViewModels.ViewModels.NotificationType.NewFriend;
            popup.Count = 2;
            var closed = false;
            popup.OnClose += (s, e) => closed = true;

            // The command switches to tab 2, sub-tab 0, and closes the popup.
            var tab = Published<SwitchTabMessage>(() => popup.NotificationCommand.Execute(null));

            Assert.Equal("You have 2 Friend Requests!", popup.Message);
            Assert.Equal(new[] { 2, 0 }, new[] { tab.TabIndex, tab.SubTabIndex });
            Assert.True(closed);
        }
    }
}

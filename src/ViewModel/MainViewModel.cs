/*
 * Main window view model that keeps the list of open tabs and opens new ones after a Google
 * sign-in and a permission check. The add, not-moderated-list and edit commands share one pattern:
 * show the load indicator, run Authenticate on a worker task, remove any login tab, then check
 * googleUser.UserPermissions and either add a tab on the UI dispatcher or show a refusal message.
 * Authenticate fills the shared googleUser field, and the tab code later reads it for tokens and
 * permissions. The class also acts as the duplex callback of the advice service, so OnShowTips can
 * open or replace tabs of tips pushed by the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DotNetOpenAuth.OAuth2;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using PackageAdvicesService.Entities;
using PackageAdvicesWpfLib.Helpers;
using PackageAdvicesWpfLib.PAServiceRef;
using PackageAdvicesWpfLib.ViewModel.Commans;
using Application = System.Windows.Application;
using UserAccountType = PackageAdvicesService.Entities.UserAccountType;

namespace PackageAdvicesWpfLib.ViewModel
{
    public partial class MainViewModel : ViewModelBase, IPAServiceCallback
    {
        /// <summary>
        /// Duplex service client created with this instance as its callback context, then shared
        /// with the add and edit list view models it opens.
        /// </summary>
        private readonly PAServiceClient paServiceClient;
        private readonly ObservableCollection<ItemViewModel> items = new ObservableCollection<ItemViewModel>();
        private readonly List<string> rangeList = new List<string>();
        /// <summary>
        /// Replaced on each successful Authenticate run and reset to an empty user on
        /// AuthenticationException, so permission checks read whatever the last run left here.
        /// </summary>
        private GoogleUser googleUser = new GoogleUser();
        private Visibility loadIndicatorVisibility = Visibility.Hidden;
        private int selectedIndex;
        private int selectedItem;
        /// <summary>
        /// Set by UpdateMsiTables and handed by reference to each new add or edit tab.
        /// </summary>
        private List<MsiTable> msiTables = new List<MsiTable>();
        private ICommand addAdviceCommand;
        private ICommand closeTabCommand;
        private ICommand editAdviceCommand;
        private ICommand notModeratedListCommand;

        public MainViewModel()
        {
            // Subscribe registers this client with the service, which is what lets OnShowTips be
            // called back later.
            paServiceClient = new PAServiceClient(new InstanceContext(this));
            paServiceClient.Subscribe();
        }

        public ObservableCollection<ItemViewModel> Items
        {
            get { return items; }
        }

        public GoogleUser CurrentUser
        {
            get { return googleUser; }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public int SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public Visibility LoadIndicatorVisibility
        {
            get { return loadIndicatorVisibility; }
            set
            {
                loadIndicatorVisibility = value;
                RaisePropertyChanged("LoadIndicatorVisibility");
            }
        }

        public List<string> RangeList
        {
            get
            {
                // Filled lazily on first read with eleven entries: "0", "100" through "900" from
                // the loop, then "1000".
                if (!rangeList.Any())
                {
                    rangeList.Add("0");
                    for (var i = 1; i < 10; i++)
                    {
                        rangeList.Add(string.Format("{0}00", i));
                    }
                    rangeList.Add("1000");
                }
                return rangeList;
            }
        }

        public List<MsiTable> MsiTables
        {
            get { return msiTables; }
            set { msiTables = value; }
        }

        /// <summary>
        /// The flag is a bool passed by value, so the command keeps the value it had on the first
        /// read of CloseTabCommand; later changes to this property do not reach an already created
        /// command.
        /// </summary>
        public bool CanExecuteCloseTabCommand { get; set; }

        public ICommand CloseTabCommand
        {
            get { return closeTabCommand ?? (closeTabCommand = new CommandHandler(CloseTabCommandHandler, CanExecuteCloseTabCommand)); }
        }

        public bool CanExecuteAddAdviceCommand { get; set; }

        public ICommand AddAdviceCommand
        {
            get { return addAdviceCommand ?? (addAdviceCommand = new CommandHandler(AddAdviceCommandHandler, CanExecuteAddAdviceCommand)); }
        }

        public bool CanExecuteNotModeratedListCommand { get; set; }

        public ICommand NotModeratedListCommand
        {
            get { return notModeratedListCommand ?? (notModeratedListCommand = new CommandHandler(NotModeratedListCommandHandler, CanExecuteNotModeratedListCommand)); }
        }

        public bool CanExecuteEditAdviceCommand { get; set; }

        public ICommand EditAdviceCommand
        {
            get { return editAdviceCommand ?? (editAdviceCommand = new CommandHandler(EditAdviceCommandHandler, CanExecuteEditAdviceCommand)); }
        }

        #region Commands

        /// <summary>
        /// Ignores parameters that are not tab view models, so a wrong binding removes nothing.
        /// </summary>
        private void CloseTabCommandHandler(object parameter)
        {
            var item = parameter as ItemViewModel;
            if (item != null)
            {
                Items.Remove(item);
            }
        }

        /// <summary>
        /// Expects the main view model itself as the command parameter; returns early without
        /// authenticating when the login tab is already open, after bringing it forward.
        /// </summary>
        private void AddAdviceCommandHandler(object parameter)
        {
            var mv = parameter as MainViewModel;
            if (mv == null || SelectLoginPageIfOpened())
            {
                return;
            }

            mv.LoadIndicatorVisibility = Visibility.Visible;

            // Authenticate blocks on network calls and possibly on an interactive browser login,
            // so it runs off the UI thread.
            var task = Task.Factory.StartNew(Authenticate);
            // ContinueWith without options runs whether or not Authenticate faulted, so the login
            // tab is removed and the permission check still happens on failure.
            task = task.ContinueWith(auth => RemoveLoginTab());
            // Runs after RemoveLoginTab has only queued its removal on the dispatcher, so the tab
            // may still be present when this check starts.
            task.ContinueWith(auth1 =>
            {
                if (googleUser.UserPermissions != null && googleUser.UserPermissions.Cancreate)
                {
                    // Tab creation and the MSI table fetch run on the dispatcher because Items is
                    // bound to the UI.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateMsiTables(mv);

                        var addAdviceVm = new AddAdviceViewModel(paServiceClient, CurrentUser, items)
                        {
                            TabName = "Add advice",
                            CanExecuteTableSelectionChanged = true,
                            CanExecuteTableCheckBoxChecked = true,
                            CanExecuteTableCheckBoxUnchecked = true,
                            MsiTables = MsiTables
                        };

                        mv.Items.Add(addAdviceVm);
                        // Selecting the last index selects the tab just appended.
                        SelectedIndex = mv.Items.Count - 1;
                        mv.LoadIndicatorVisibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    // A null UserPermissions, as after a failed sign-in, ends up here as a
                    // refusal.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        mv.LoadIndicatorVisibility = Visibility.Hidden;
                        MessageBox.Show(Application.Current.MainWindow, "You don't have permissions to add advice.");
                    }));
                }
            });
        }

        /// <summary>
        /// Same flow as adding an advice, but it needs Canedit and opens the list of advices that
        /// still await moderation.
        /// </summary>
        private void NotModeratedListCommandHandler(object parameter)
        {
            var mv = parameter as MainViewModel;
            if (mv == null || SelectLoginPageIfOpened())
            {
                return;
            }

            mv.LoadIndicatorVisibility = Visibility.Visible;

            var task = Task.Factory.StartNew(Authenticate);
            task = task.ContinueWith(auth => RemoveLoginTab());
            task.ContinueWith(auth1 =>
            {
                if (googleUser.UserPermissions != null && googleUser.UserPermissions.Canedit)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var notModeratedListVm = new EditAdviceListViewModel(paServiceClient, CurrentUser)
                        {
                            TabName = "Not moderated list",
                        };

                        mv.Items.Add(notModeratedListVm);
                        SelectedIndex = mv.Items.Count - 1;
                        mv.LoadIndicatorVisibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        mv.LoadIndicatorVisibility = Visibility.Hidden;
                        MessageBox.Show(Application.Current.MainWindow, "You don't have permissions to edit advices.");
                    }));
                }
            });
        }

        /// <summary>
        /// Takes the advice to edit as the parameter and updates this instance rather than a
        /// passed-in view model.
        /// </summary>
        private void EditAdviceCommandHandler(object parameter)
        {
            var advice = parameter as Advice;
            if (advice == null || SelectLoginPageIfOpened())
            {
                return;
            }

            LoadIndicatorVisibility = Visibility.Visible;

            var task = Task.Factory.StartNew(Authenticate);
            task = task.ContinueWith(auth => RemoveLoginTab());
            task.ContinueWith(auth1 =>
            {
                if (googleUser.UserPermissions != null && googleUser.UserPermissions.Canedit)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Refreshes MsiTables synchronously on the UI thread before the edit tab
                        // copies the list.
                        UpdateMsiTables(this);

                        var editAdviceVm = new EditAdviceViewModel
                        {
                            TabName = "Edit advice",
                            CanExecuteTableSelectionChanged = true,
                            CanExecuteTableCheckBoxChecked = true,
                            CanExecuteTableCheckBoxUnchecked = true,
                            MsiTables = MsiTables,
                            TableAdvice = advice
                        };

                        Items.Add(editAdviceVm);
                        SelectedIndex = Items.Count - 1;
                        LoadIndicatorVisibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadIndicatorVisibility = Visibility.Hidden;
                        MessageBox.Show(Application.Current.MainWindow, "You don't have permissions to edit advice.");
                    }));
                }
            });
        }

        /// <summary>
        /// The lookup and removal are queued to the dispatcher, so this returns before the tab is
        /// actually gone.
        /// </summary>
        private void RemoveLoginTab()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // SingleOrDefault throws if two login tabs exist, so the code assumes at most one.
                var loginTab = items.SingleOrDefault(item => item is LoginViewModel);
                if (loginTab != null)
                {
                    items.Remove(loginTab);
                }
            }));
        }

        /// <summary>
        /// The index is computed on the caller's thread and only the selection is queued; the
        /// return value tells command handlers to stop instead of starting another sign-in.
        /// </summary>
        private bool SelectLoginPageIfOpened()
        {
            var loginPageIdx = items.ToList().FindIndex(item => item is LoginViewModel);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (loginPageIdx > -1)
                {
                    SelectedIndex = loginPageIdx;
                }
            }));

            return loginPageIdx > -1;
        }

        /// <summary>
        /// Looks up the tab by Equals and queues the selection; if the tab is not found, FindIndex
        /// gives -1 and that becomes SelectedIndex.
        /// </summary>
        private void SelectItem(ItemViewModel itemVm)
        {
            var itemIdx = items.ToList().FindIndex(item => item.Equals(itemVm));
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedIndex = itemIdx;
            }));
        }

        /// <summary>
        /// With no access token the service is not called and the previous MsiTables list stays in
        /// place.
        /// </summary>
        private void UpdateMsiTables(MainViewModel mv)
        {
            if (!string.IsNullOrEmpty(mv.googleUser.AccessToken))
            {
                mv.MsiTables = paServiceClient.GetMsiTables(mv.googleUser.AccessToken, mv.googleUser.RefreshToken,
                    UserAccountType.Google);
            }
        }

        /// <summary>
        /// Fills googleUser in three steps: load an access token, read the profile JSON from the
        /// Google user-info endpoint, then ask the advice service for this user's permissions with
        /// both tokens.
        /// </summary>
        public void Authenticate()
        {
            var authenticator = CreateAuthenticator();
            try
            {
                authenticator.LoadAccessToken();
                // With no access token, googleUser is left as it was, including any permissions
                // from an earlier run.
                if (authenticator.State.AccessToken != null)
                {
                    var accessUserInfo = "https://www.googleapis.com/oauth2/v1/userinfo?access_token=" + authenticator.State.AccessToken;
                    using (var client = new System.Net.Http.HttpClient())
                    using (var stream = client.GetStreamAsync(accessUserInfo).Result)
                    {
                        var ser = new DataContractJsonSerializer(typeof(GoogleUser));
                        // The serializer builds a new GoogleUser from the JSON, so the token and
                        // permission fields are set afterwards on that new object.
                        googleUser = (GoogleUser)ser.ReadObject(stream);
                    }
                    googleUser.AccessToken = authenticator.State.AccessToken;
                    googleUser.RefreshToken = authenticator.State.RefreshToken;
                    googleUser.UserPermissions = paServiceClient.GetUserPermissions(
                        authenticator.State.AccessToken, authenticator.State.RefreshToken, UserAccountType.Google);
                }
            }
            catch (AuthenticationException)
            {
                // Only AuthenticationException is caught here; an empty user has null permissions,
                // so each command then shows its refusal message.
                googleUser = new GoogleUser();
            }
        }

        /// <summary>
        /// Called with the sign-in address when interactive authorization starts; it hides the load
        /// indicator and shows a login tab holding that address.
        /// </summary>
        public void OnStartBrowserDelegate(string url)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadIndicatorVisibility = Visibility.Hidden;

                items.Add(new LoginViewModel
                {
                    TabName = "Login",
                    LoginUrl = url
                });
                // Selects the login tab just added so the user sees the sign-in page.
                SelectedIndex = Items.Count - 1;
            }));
        }

        private static class ClientCredentials
        {
            public const string ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
            public const string ClientSecret = "YOUR_CLIENT_SECRET";
        }

        /// <summary>
        /// Prefers the cached refresh token and returns it after a successful refresh; a
        /// ProtocolException from a rejected token is swallowed and falls through to interactive
        /// authorization.
        /// </summary>
        private IAuthorizationState GetAuthorization(NativeApplicationClient client)
        {
            var authMgr = new AuthorizationMgr();
            authMgr.SetStartBrowserDelegate(OnStartBrowserDelegate);
            var refreshToken = AuthorizationMgr.GetCachedRefreshToken("tips_viewer", "YOUR_TOKEN_CACHE_KEY");
            if (refreshToken != null)
            {
                try
                {
                    client.RefreshToken(refreshToken); // throws if refresh token has been revoked
                    return refreshToken;   // use cached refresh token
                }
                catch (DotNetOpenAuth.Messaging.ProtocolException)
                {
                }
            }

            //interactive authorization
            const string scopeApi = "https://www.googleapis.com/auth/userinfo.profile";
            const string scopeEmail = "https://www.googleapis.com/auth/userinfo.email";
            // Asks for profile and email scopes; the browser step goes through the delegate
            // registered above, which opens the login tab.
            refreshToken = authMgr.RequestNativeAuthorization(client, scopeApi, scopeEmail);
            // Caches the new refresh token under the same names it was read from, so the next run
            // can skip the browser.
            authMgr.SetCachedRefreshToken("tips_viewer", "YOUR_TOKEN_CACHE_KEY", refreshToken);
            return refreshToken;
        }
        #endregion

        /// <summary>
        /// Service callback; each result becomes a tab titled by its header text, matched against
        /// open tabs without regard to case.
        /// </summary>
        public void OnShowTips(List<FindAdviceResult> tips)
        {
            tips.ForEach(t =>
            {
                // A fresh view model is always built; an open tab with the same title is replaced
                // in place rather than updated.
                var existingTab = Items.FirstOrDefault(ta => ta.TabName.Equals(t.HeaderText, StringComparison.InvariantCultureIgnoreCase));

                var newTabVm = new ShowTableTipsViewModel
                {
                    TabName = t.HeaderText,
                    Tips = t.Tips
                };

                if (existingTab == null)
                {
                    Items.Add(newTabVm);
                }
                else
                {
                    // Assigning by index keeps the replaced tab at its position in the tab strip.
                    var existingTabIdx = Items.IndexOf(existingTab);
                    if (existingTabIdx >= 0)
                    {
                        Items[existingTabIdx] = newTabVm;
                    }
                }

                // Selects each tab in turn, so after the loop the selection is queued for the last
                // result's tab.
                SelectItem(newTabVm);
            });
        }
    }
}
